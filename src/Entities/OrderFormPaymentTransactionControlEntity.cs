using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Enums;

namespace GALREVAN.OrderService.Entities
{
    /// <summary>
    /// A row of OrderFormPaymentTransactionControl: a reconciliation record of a payment, as the
    /// payment provider reported it for a period.
    /// </summary>
    public class OrderFormPaymentTransactionControlEntity
    {
        public Guid ApplicationId { get; set; }
        [Key]
        public Guid Id { get; set; }
        public string OriginalPaymentId { get; set; }
        public string OriginalOrderId { get; set; }
        public decimal? OriginalAmount { get; set; }
        public string TransactionId { get; set; }
        public string OrderNumber { get; set; }
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string Description { get; set; }
        public decimal? Amount { get; set; }
        public string ErrorMessage { get; set; }
        public DateTime? SubmittedTime { get; set; }
        public int Status { get; set; }
        public Guid PeriodId { get; set; }
        public string MetadataContent { get; set; }

        [NotMapped]
        public PaymentStatusEnum StatusEnumObj { get => (PaymentStatusEnum)Status; set => Status = (int)value; }

        [NotMapped]
        public List<MetadataValue> MetadataContentObjs { get => JsonColumn.Read<List<MetadataValue>>(MetadataContent); set => MetadataContent = JsonColumn.Write(value); }
    }
}
