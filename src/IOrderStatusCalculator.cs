using GALREVAN.OrderService.Entities.Interfaces;

namespace GALREVAN.OrderService.Business;

/// <summary>
/// Provides order status calculation
/// </summary>
public interface IOrderStatusCalculator
{
    /// <summary>
    /// Calculate order status based on order status
    /// </summary>
    Task CalculateOrderStatus(IOrderGroup orderGroup);

    /// <summary>
    /// Calculate order status on an list of orders
    /// </summary>
    Task CalculateOrderStatus(IEnumerable<IOrderGroup> orderGroups);
}
