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
        string CustomerId { get; set; }
        string CustomerName { get; set; }
        decimal? OrderFormsTotal { get; set; }
        DateTime? OrderDate { get; set; }
        OrderStatusEnum StatusEnumObj { get; set; }
        string CreatedChannel { get; set; }
        IEnumerable<IOrderAddress> Addresses { get; }
        IEnumerable<IOrderForm> OrderForms { get; }
    }
}
