using GALREVAN.Framework.Business;
using GALREVAN.OrderService.Entities.Interfaces;

namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Service for order forms; it declares no members of its own.
    /// </summary>
    public class OrderFormService : IOrderFormService
    {
    }
}
