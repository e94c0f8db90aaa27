/*
 * Converts order forms among three shapes: the BaseOrderFormEntity stored form, the OrderForm
 * model, and the IOrderForm interface. Entity-to-model and model-to-entity conversions are
 * asynchronous with single and collection overloads.
 */
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Interfaces;

namespace GALREVAN.OrderService.Business
{
    public interface IOrderFormFactory
    {
        Task<OrderForm> ConvertEntityToOrderForm(BaseOrderFormEntity orderForm);

        /// <summary>
        /// Adds two flags named for payments and line items; the overload above passes neither.
        /// </summary>
        Task<OrderForm> ConvertEntityToOrderForm(BaseOrderFormEntity orderForm, bool getPayments, bool getLineItems);

        Task<IEnumerable<OrderForm>> ConvertEntityToOrderForm(IEnumerable<BaseOrderFormEntity> orderForms);

        Task<IEnumerable<OrderForm>> ConvertEntityToOrderForm(IEnumerable<BaseOrderFormEntity> orderForms, bool getPayments, bool getLineItems);

        Task<BaseOrderFormEntity> ConvertOrderFormToEntity(OrderForm orderForm);

        Task<IEnumerable<BaseOrderFormEntity>> ConvertOrderFormToEntity(IEnumerable<OrderForm> orderForms);

        /// <summary>
        /// These IOrderForm conversions are synchronous, unlike the entity conversions above.
        /// </summary>
        BaseOrderFormEntity ConvertIOrderFormToEntity(IOrderForm orderForm);

        OrderForm ConvertIOrderFormToOrderForm(IOrderForm orderForm);

        IEnumerable<OrderForm> ConvertIOrderFormToOrderForm(IEnumerable<IOrderForm> orderForms);
    }
}
