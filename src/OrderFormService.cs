using GALREVAN.Framework.Business;
using GALREVAN.OrderService.Entities.Interfaces;

namespace GALREVAN.OrderService.Business
{
    public class OrderFormService : IOrderFormService
    {
        private readonly IOrderService _orderService;

        public OrderFormService(IOrderService orderService)
        {
            _orderService = orderService;
        }

        /// <summary>
        /// Saves the form, its line items and payments through the order service, which also clears
        /// the order's cache entry.
        /// </summary>
        public virtual async Task<IOrderForm> SaveAsync(Guid applicationId, IOrderForm orderForm, RequestUser actor)
        {
            var saved = await _orderService.SaveOrderFormsAsync(applicationId, new OrderId(orderForm.OrderId), new[] { orderForm }, actor);
            return saved?.FirstOrDefault();
        }
    }
}
