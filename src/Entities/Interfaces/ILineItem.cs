using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Enums;

namespace GALREVAN.OrderService.Entities.Interfaces
{
    /// <summary>
    /// A line item of an order form.
    /// </summary>
    public interface ILineItem
    {
        Guid ApplicationId { get; set; }
        Guid OrderId { get; set; }
        Guid OrderFormId { get; set; }
        string CustomerId { get; set; }
        string CustomerName { get; set; }
        Guid LineItemId { get; set; }
        string Description { get; set; }
        string ItemId { get; set; }
        string ItemName { get; set; }
        string ItemDescription { get; set; }
        string Unit { get; set; }
        double Quantity { get; set; }
        double PlacedPrice { get; set; }
        double ListPrice { get; set; }
        double LineItemDiscountAmount { get; set; }
        double OrderLevelDiscountAmount { get; set; }
        double ExtendPrice { get; set; }
        double SaleTax { get; set; }
        OrderStatusEnum OrderStatusObj { get; set; }
        string MetaContentType { get; set; }
        List<MetadataValue> MetadataContentObjs { get; set; }
        bool? IsSync { get; set; }
        Guid OrigLineItemId { get; set; }
    }
}
