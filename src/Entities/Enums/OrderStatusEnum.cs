namespace GALREVAN.OrderService.Entities.Enums
{
    /// <summary>
    /// Status of an order, its forms and line items. Stored as a number (a byte on BaseOrders).
    /// </summary>
    public enum OrderStatusEnum
    {
        New = 0,
        AwaitingPayment = 1,
        Pending = 2,
        Paid = 3,
        Completed = 4,
        Cancelled = 5,
        PartiallyPaid = 6
    }
}
