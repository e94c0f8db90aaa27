using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Enums;

namespace GALREVAN.OrderService.Entities.Interfaces
{
    /// <summary>
    /// A payment on an order form.
    /// </summary>
    public interface IPayment : IMetadataContentObjs
    {
        Guid ApplicationId { get; set; }
        Guid OrderId { get; set; }
        Guid OrderFormId { get; set; }
        Guid PaymentId { get; set; }
        string Description { get; set; }
        string PaymentDescriptionStatus { get; set; }
        string BillingAddressId { get; set; }
        PaymentStatusEnum StatusEnumObj { get; set; }
        TransactionTypeEnum TransactionTypeObj { get; set; }
        Guid PaymentMethodId { get; set; }
        string PaymentMethodName { get; set; }
        DateTime SubmittedTime { get; set; }
        string SubmittedUserId { get; set; }
        string CustomerId { get; set; }
        string CustomerName { get; set; }
        decimal Amount { get; set; }
        string ValidationCode { get; set; }
        string AuthorizationCode { get; set; }
        string TransactionType { get; set; }
        string TransactionId { get; set; }
        string ProviderTransactionId { get; set; }
        string InvoiceNumber { get; set; }
        int PaymentType { get; set; }
        string MetaContentType { get; set; }
        bool? IsSync { get; set; }
    }
}
