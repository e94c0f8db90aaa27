using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Enums;

namespace GALREVAN.OrderService.Entities.Interfaces
{
    /// <summary>
    /// An order group: a cart, a wishlist or an order, with its addresses and forms.
    /// </summary>
    public interface IOrderGroup
    {
        Guid ApplicationId { get; set; }
        Guid Id { get; set; }
        string Name { get; set; }
        string Type { get; set; }
        string OrderNumber { get; set; }
        string DisplayName { get; set; }
        string Description { get; set; }
        string CustomerId { get; set; }
        string CustomerName { get; set; }
        string AddressId { get; set; }
        string SupplierAddressId { get; set; }
        string CustomerAddressId { get; set; }
        string BillingCurrency { get; set; }
        decimal? OrderFormsTotal { get; set; }
        DateTime? CustomTermEndDate { get; set; }
        DateTime? LastPaymentDate { get; set; }
        DateTime? OrderDate { get; set; }
        OrderStatusEnum StatusEnumObj { get; set; }
        List<MetadataValue> MetadataObjs { get; set; }
        List<MetadataValue> MetadataContentObjs { get; set; }
        string CreatedChannel { get; set; }
        string MetaContentType { get; set; }
        List<LabelsObj> LabelsObjs { get; set; }
        string WorkflowState { get; set; }
        string TrackingNumber { get; set; }
        bool? IsSync { get; set; }
        IEnumerable<IOrderAddress> Addresses { get; }
        IEnumerable<IOrderForm> OrderForms { get; }
    }
}
