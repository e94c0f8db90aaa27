using GALREVAN.OrderService.Entities.Interfaces;
using GALREVAN.OrderService.Entities;

namespace GALREVAN.OrderService.Business;

/// <summary>
/// Provides tax calculation
/// </summary>
public interface ITaxCalculator
{
    /// <summary>
    /// Works on a single order form. The method returns no value, so any tax result is stored on
    /// the passed form.
    /// </summary>
    Task CalculateTax(IOrderForm orderForm);
}
