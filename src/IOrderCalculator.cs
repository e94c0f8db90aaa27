/*
 * Recalculates whole order groups, singly or in batches, with a separate pair of entry points for
 * the completed variant.
 */
using GALREVAN.OrderService.Entities.Interfaces;

namespace GALREVAN.OrderService.Business
{
    public interface IOrderCalculator
    {
        Task RecalculateOrder(IOrderGroup orderGroup);

        Task RecalculateOrder(IEnumerable<IOrderGroup> orderGroup);

        Task RecalculateOrderCompleted(IOrderGroup orderGroup);

        Task RecalculateOrderCompleted(IEnumerable<IOrderGroup> orderGroups);
    }
}
