/*
 * Drives recalculation of order groups by skipping cancelled groups, having the form calculator
 * recompute each group's forms, letting the status calculator set the status from payments, and
 * then summing the form totals onto the group. A separate completion pass skips completed groups,
 * refreshes the captured payment totals on their forms, and reruns the status calculation. Each
 * single-group overload wraps its group in a one-element array and calls the list version.
 */
using System.Threading.Tasks;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.OrderService.Entities.Interfaces;
namespace GALREVAN.OrderService.Business
{
	public class DefaultOrderCalculator : IOrderCalculator
	{
		private readonly IOrderFormCalculator _orderFormCalculator;
		private readonly IOrderStatusCalculator _orderStatusCalculator;

		public DefaultOrderCalculator(IOrderFormCalculator orderFormCalculator, IOrderStatusCalculator orderStatusCalculator)
		{
			_orderFormCalculator = orderFormCalculator;
			_orderStatusCalculator = orderStatusCalculator;
		}

		/// <summary>
		/// 重新计算订单
		/// </summary>
		public virtual Task RecalculateOrder(IOrderGroup orderGroup)
		{
			return RecalculateOrder(new[] { orderGroup });
		}

		/// <summary>
		/// 重新计算订单
		/// </summary>
		public virtual async Task RecalculateOrder(IEnumerable<IOrderGroup> orderGroups)
		{
			foreach (var orderGroup in orderGroups)
			{
                //订单状态的取消
				if (orderGroup.StatusEnumObj == OrderStatusEnum.Cancelled) { continue; }
				// 计算每个配送方式的总额
				await _orderFormCalculator.RecalculateOrderForm(orderGroup, orderGroup.OrderForms);
				// 根据付款,配送更新订单状态
				await _orderStatusCalculator.CalculateOrderStatus(orderGroup);
                // Runs after the forms are recalculated, so it sums their fresh totals; e.g. forms
                // with totals 30 and 20 give 50.
                orderGroup.OrderFormsTotal = orderGroup.OrderForms.Sum(x => x.Total);
			}
		}

		/// <summary>
		/// 完成订单
		/// </summary>
		public virtual Task RecalculateOrderCompleted(IOrderGroup orderGroup)
		{
			return RecalculateOrderCompleted(new[] { orderGroup });
		}

		/// <summary>
		/// 完成订单
		/// </summary>
		public virtual async Task RecalculateOrderCompleted(IEnumerable<IOrderGroup> orderGroups)
		{
			foreach (var orderGroup in orderGroups)
			{
				// The completion pass does not update the group's forms total.
				if (orderGroup.StatusEnumObj == OrderStatusEnum.Completed) { continue; }
				// 计算每个配送方式的总额
				await _orderFormCalculator.RecalculateOrderFormCompleted(orderGroup, orderGroup.OrderForms);
				// 根据付款,配送更新订单状态
				await _orderStatusCalculator.CalculateOrderStatus(orderGroup);
			}
		}
	}
}
