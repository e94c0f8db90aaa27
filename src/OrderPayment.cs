/*
 * Records one payment against an order form, linked by OrderId and OrderFormId and exposed through
 * the IPayment interface. It holds the amount, method, submitter and submission time, status, and
 * provider-side identifiers such as authorization code, transaction id and invoice number.
 */
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Enums;
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.OrderService.Business
{
    public class OrderPayment : BaseApplicationEntity, GALREVAN.OrderService.Entities.Interfaces.IPayment
    {
        public Guid OrderId { get; set; }
        public Guid OrderFormId { get; set; }
        public Guid PaymentId { get; set; }
        public string Description { get; set; }
        public string PaymentDescriptionStatus { get; set; }
        public string BillingAddressId { get; set; }

        /// <summary>
        /// The transaction kind appears twice, as the enum TransactionTypeObj and as the free
        /// string TransactionType, and nothing here keeps them aligned.
        /// </summary>
        public PaymentStatusEnum StatusEnumObj { get; set; }
        public TransactionTypeEnum TransactionTypeObj { get; set; }
        public Guid PaymentMethodId { get; set; }
        [MaxLength(200)]
        public string PaymentMethodName { get; set; }
        /// <summary>
        /// Non-nullable, so an unset time is DateTime.MinValue.
        /// </summary>
        public DateTime SubmittedTime { get; set; }
        public string SubmittedUserId { get; set; }
        [StringLength(100)]
        public string CustomerId { get; set; }
        [StringLength(200)]
        public string CustomerName { get; set; }
        /// <summary>
        /// Amount is decimal, matching the totals on OrderForm.
        /// </summary>
        public decimal Amount { get; set; }

        [MaxLength(64)]
        public string ValidationCode { get; set; }
        [MaxLength(255)]
        public string AuthorizationCode { get; set; }
        [MaxLength(255)]
        public string TransactionType { get; set; }
        [MaxLength(255)]
        public string TransactionId { get; set; }
        [MaxLength(255)]
        public string ProviderTransactionId { get; set; }
        [MaxLength(512)]
        public string InvoiceNumber { get; set; }
        /// <summary>
        /// PaymentType is a plain int next to the enum fields, and this class gives no meaning to
        /// its values.
        /// </summary>
        public int PaymentType { get; set; }

        public string MetaContentType { get; set; }
        public List<MetadataValue> MetadataContentObjs { get; set; }
        public bool? IsSync { get; set; }
    }
}
