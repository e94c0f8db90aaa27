/*
 * Reports each deleted order group to the logging service as a tracked event, carrying the order's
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
    public class LogOrderGroupAfterDeletedInterceptor : IOrderGroupAfterDeletedInterceptor
    {
        private readonly ILoggingService _loggingService;

        public int Order { get; } = 99;

        public LogOrderGroupAfterDeletedInterceptor(
            ILoggingService loggingService)
        {
            _loggingService = loggingService;
        }

        public virtual async Task Intercept(BaseOrderEntity order, RequestUser actor)
        {
            // For an order of type A named Spring, the message is DeleteBaseOrder[type:A][Spring],
            // so the two fields read back from the text in that order.
            _loggingService.TrackEvent(order.ApplicationId, actor, "Order", ActionEvent.UpdateEntity, "OrderGroup", order.Id.ToString(), $"DeleteBaseOrder[type:{order.Type}][{order.Name}]");
        }
    }
}
