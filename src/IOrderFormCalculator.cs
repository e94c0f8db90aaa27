/*
 * Recalculates order forms inside their owning order group: each call takes the group plus one or
 * more forms, and a completed variant mirrors the plain pair.
 */
using GALREVAN.OrderService.Entities.Interfaces;

namespace GALREVAN.OrderService.Business
{
    public interface IOrderFormCalculator
    {
        Task RecalculateOrderForm(IOrderGroup orderGroup, IOrderForm orderForm);

        Task RecalculateOrderForm(IOrderGroup orderGroup, IEnumerable<IOrderForm> orderForms);

        Task RecalculateOrderFormCompleted(IOrderGroup orderGroup, IOrderForm orderForm);

        Task RecalculateOrderFormCompleted(IOrderGroup orderGroup, IEnumerable<IOrderForm> orderForms);
    }
}
