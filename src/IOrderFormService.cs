/*
 * Saves one IOrderForm for an application on behalf of a RequestUser, returning the form.
 */
using GALREVAN.Framework.Business;
using GALREVAN.OrderService.Entities.Interfaces;

namespace GALREVAN.OrderService.Business
{
    public interface IOrderFormService
    {
        Task<IOrderForm> SaveAsync(Guid applicationId, IOrderForm orderForm, RequestUser actor);
    }
}
