/*
 * Hook named for before an order group is saved: an integer Order plus Intercept receiving the
 * order entity and actor.
 */
using GALREVAN.Framework.Business;
using GALREVAN.OrderService.Entities;

namespace GALREVAN.OrderService.Business
{
    public interface IOrderGroupBeforeSaveInterceptor
    {
        int Order { get; }

        Task Intercept(BaseOrderEntity order, RequestUser actor);
    }
}
