/*
 * Sets an order group's status from the payments on its first form, which GetOrCreateFirstForm
 * creates under the name "Default" if needed. A fully captured form with a Captured payment makes
 * the order Completed. Otherwise, a PartiallyCaptured payment gives PartiallyPaid and a payment
 * below that gives AwaitingPayment. The chosen status is written to the group, the form and all of
 * its lines.
 */
using System.Threading.Tasks;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.OrderService.Entities.Interfaces;
namespace GALREVAN.OrderService.Business
{
	public class DefaultOrderStatusCalculator : IOrderStatusCalculator
	{
		/// <summary>
		/// 根据付款和物流配送更新订单状态
		/// </summary>
		public virtual Task CalculateOrderStatus(IOrderGroup orderGroup)
		{
			return CalculateOrderStatus(new[] { orderGroup });
		}

		/// <summary>
		/// 根据付款和物流配送更新订单状态
		/// </summary>
		public virtual async Task CalculateOrderStatus(IEnumerable<IOrderGroup> orderGroups)
		{
			foreach (var orderGroup in orderGroups)
			{
				var form = orderGroup.GetOrCreateFirstForm("Default");
				// When there are no payments, the status stays unchanged.
				var payments = form.Payments;
				// 先判断是否需要处理订单状态
				if (!payments.Any()) { continue; }
				// 订单已支付
				if (form.CapturedPaymentTotal == form.Total)
				{
					// 支付状态为已经支付
					if (payments.Any(x => x.StatusEnumObj == PaymentStatusEnum.Captured))
					{
						// Completion needs both an exact total match and a Captured payment; e.g.
						// captured 100 of total 100 with only PartiallyCaptured payments falls
						// through to PartiallyPaid.
						UpdateOrderStatus(orderGroup, OrderStatusEnum.Completed);
						continue;
					}
				}
                //订单部分支付金额处理
				if (payments.Where(x => x.StatusEnumObj == PaymentStatusEnum.PartiallyCaptured).Any())
				{
					UpdateOrderStatus(orderGroup, OrderStatusEnum.PartiallyPaid);
					continue;
				}
                //订单待支付处理
				if (payments.Where(x => x.StatusEnumObj < PaymentStatusEnum.PartiallyCaptured).Any())
				{
					// If every payment is above PartiallyCaptured but the totals differ, no branch
					// matches and the status stays as it was.
					UpdateOrderStatus(orderGroup, OrderStatusEnum.AwaitingPayment);
					continue;
				}
			}

			await Task.CompletedTask;
		}

		/// <summary>
		/// 修改订单状态
		/// </summary>
		private void UpdateOrderStatus(IOrderGroup orderGroup, OrderStatusEnum status)
		{
			var orderForm = orderGroup.GetOrCreateFirstForm("Default");
			orderGroup.StatusEnumObj = status;
			orderForm.StatusObj = status;
			// The line statuses follow the form so that the group, the form and the lines agree.
			foreach (var x in orderForm.LineItems) x.OrderStatusObj = status;
		}
	}
}
