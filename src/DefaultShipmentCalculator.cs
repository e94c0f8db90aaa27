/*
 * Declares a shipment calculator class with no members.
 */
namespace GALREVAN.OrderService.Business
{
    public class DefaultShipmentCalculator : IShipmentCalculator
    {
    }
}
