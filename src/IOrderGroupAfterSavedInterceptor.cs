/*
 * Hook named for after an order group is saved: an integer Order plus Intercept receiving the
 * order entity and actor.
 */
using GALREVAN.Framework.Business;
using GALREVAN.OrderService.Entities;

namespace GALREVAN.OrderService.Business
{
    public interface IOrderGroupAfterSavedInterceptor
    {
        int Order { get; }

        Task Intercept(BaseOrderEntity order, RequestUser actor);
    }
}
