using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Enums;

namespace GALREVAN.OrderService.Entities.Interfaces
{
    /// <summary>
    /// One form of an order, with its line items and payments.
    /// </summary>
    public interface IOrderForm
    {
        Guid ApplicationId { get; set; }
        Guid OrderId { get; set; }
        Guid OrderFormId { get; set; }
        string Type { get; set; }
        string Name { get; set; }
        string BillingAddressId { get; set; }
        string OrderNumber { get; set; }
        decimal DiscountAmount { get; set; }
        decimal SubTotal { get; set; }
        decimal ShippingTotal { get; set; }
        decimal HandlingTotal { get; set; }
        decimal TaxTotal { get; set; }
        decimal Total { get; set; }
        decimal AuthorizedPaymentTotal { get; set; }
        decimal CapturedPaymentTotal { get; set; }
        OrderStatusEnum StatusObj { get; set; }
        List<MetadataValue> MetadataObjs { get; set; }
        List<MetadataValue> MetadataContentObjs { get; set; }
        string MetaContentType { get; set; }
        bool? IsSync { get; set; }
        IEnumerable<ILineItem> LineItems { get; }
        IEnumerable<IPayment> Payments { get; }
    }
}
