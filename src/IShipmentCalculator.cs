namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Calculates the shipment part of an order. The default calculator adds nothing.
    /// </summary>
    public interface IShipmentCalculator
    {
    }
}
