using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.OrderService.Entities.Interfaces;

namespace GALREVAN.OrderService.Entities
{
    /// <summary>
    /// A row of BaseOrderFormPayments: a payment on an order form.
    /// </summary>
    public class BaseOrderFormPaymentEntity : BaseApplicationEntity, IPayment
    {
        [Key]
        public Guid PaymentId { get; set; }
        public Guid OrderId { get; set; }
        public Guid OrderFormId { get; set; }
        public string Description { get; set; }
        public string PaymentDescriptionStatus { get; set; }
        public string BillingAddressId { get; set; }
        public Guid PaymentMethodId { get; set; }
        public string PaymentMethodName { get; set; }
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string ValidationCode { get; set; }
        public string AuthorizationCode { get; set; }
        public string TransactionType { get; set; }
        public string TransactionId { get; set; }
        public string ProviderTransactionId { get; set; }
        public DateTime SubmittedTime { get; set; }
        public string SubmittedUserId { get; set; }
        public decimal Amount { get; set; }
        public int PaymentType { get; set; }
        public string InvoiceNumber { get; set; }
        public int Status { get; set; }
        public string MetaContentType { get; set; }
        public string MetadataContent { get; set; }
        public string Metadata { get; set; }
        public bool? IsSync { get; set; }

        [NotMapped]
        public PaymentStatusEnum StatusEnumObj { get => (PaymentStatusEnum)Status; set => Status = (int)value; }

        [NotMapped]
        public TransactionTypeEnum TransactionTypeObj { get; set; }

        [NotMapped]
        public List<MetadataValue> MetadataContentObjs { get => JsonColumn.Read<List<MetadataValue>>(MetadataContent); set => MetadataContent = JsonColumn.Write(value); }
    }
}
