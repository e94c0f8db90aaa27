/*
 * Returns at once without touching the form, so TaxTotal stays the sum of the lines' sales taxes.
 */
using System.Threading.Tasks;
using GALREVAN.OrderService.Entities.Interfaces;
namespace GALREVAN.OrderService.Business
{
	public class DefaultTaxCalculator : ITaxCalculator
	{
		/// <summary>
		/// 计算销售税
		/// </summary>
		public virtual Task CalculateTax(IOrderForm orderForm)
		{
			return Task.CompletedTask;
		}
	}
}
