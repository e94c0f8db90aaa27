/*
 * Recalculates one ILineItem, asynchronously, returning nothing.
 */
using GALREVAN.OrderService.Entities.Interfaces;

namespace GALREVAN.OrderService.Business
{
    public interface ILineItemCalculator
    {
        Task RecalculateLineItem(ILineItem lineItem);
    }
}
