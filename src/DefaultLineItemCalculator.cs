/*
 * Recalculates one order line's extended price in place, using the placed price when no list price
 * is set.
 */
using System.Threading.Tasks;
using GALREVAN.OrderService.Entities.Interfaces;
namespace GALREVAN.OrderService.Business
{
	/// <summary>
	/// 计算当前订单行金额
	/// </summary>
	public class DefaultLineItemCalculator : ILineItemCalculator
	{
		/// <summary>
		/// 计算当前订单行金额
		/// </summary>
		public virtual Task RecalculateLineItem(ILineItem lineItem)
		{
			if (lineItem.ListPrice == 0)
			{
				lineItem.ListPrice = lineItem.PlacedPrice;
			}

			// Discounts are amounts, not rates; e.g. list price 10, quantity 3, line discount 4
			// and order discount 1 give 25.
			lineItem.ExtendPrice = lineItem.ListPrice * lineItem.Quantity - lineItem.LineItemDiscountAmount - lineItem.OrderLevelDiscountAmount;
			return Task.CompletedTask;
		}
	}
}
