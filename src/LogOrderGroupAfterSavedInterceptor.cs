/*
 * Reports each saved order group to the logging service as a tracked event, carrying the order's
 * application id, the acting user and the order id as text, with a message built from the order's
 * type and name.
 */
using GALREVAN.Framework.Logging;
using GALREVAN.OrderService.Entities;
using GALREVAN.Framework.Business;
using System.Threading.Tasks;
using GALREVAN.Framework.Logging.Models.Enums;

/// <summary>
/// Log Order Group Interceptor
/// </summary>
namespace GALREVAN.OrderService.Business
{
    public class LogOrderGroupAfterSavedInterceptor : IOrderGroupAfterSavedInterceptor
    {
        private readonly ILoggingService _loggingService;

        public int Order { get; } = 99;

        public LogOrderGroupAfterSavedInterceptor(
            ILoggingService loggingService)
        {
            _loggingService = loggingService;
        }

        public virtual async Task Intercept(BaseOrderEntity order, RequestUser actor)
        {
            // Differs from the deletion logger only in its message prefix; an order of type A
            // named Spring yields ModifyBaseOrder[type:A][Spring].
            _loggingService.TrackEvent(order.ApplicationId, actor, "Order", ActionEvent.UpdateEntity, "OrderGroup", order.Id.ToString(), $"ModifyBaseOrder[type:{order.Type}][{order.Name}]");
        }
    }
}
