/*
 * Recomputes the money totals of order forms. For each form that is not cancelled, it runs a
 * pre-calculation hook and recalculates every line through the injected line calculator. It then
 * sums the lines' extended prices, sales taxes and discounts onto the form, calls the tax
 * calculator and sets the form total. The completion methods instead set each form's captured
 * payment total from its payments, leaving completed forms as they are.
 */
using System.Threading.Tasks;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.OrderService.Entities.Interfaces;
namespace GALREVAN.OrderService.Business
{
	public class DefaultOrderFormCalculator : IOrderFormCalculator
	{
		private readonly ITaxCalculator _taxCalculator;
		private readonly ILineItemCalculator _lineItemCalculator;
		public DefaultOrderFormCalculator(ILineItemCalculator lineItemCalculator, ITaxCalculator taxCalculator)
		{
			_lineItemCalculator = lineItemCalculator;
			_taxCalculator = taxCalculator;
		}

		/// <summary>
		/// 重算购物车
		/// </summary>
		public virtual Task RecalculateOrderForm(IOrderGroup orderGroup, IOrderForm orderForm)
		{
			return RecalculateOrderForm(orderGroup, new[] { orderForm });
		}

		/// <summary>
		/// 重算购物车
		/// </summary>
		public virtual async Task RecalculateOrderForm(IOrderGroup orderGroup, IEnumerable<IOrderForm> orderForms)
		{
			// The total is set only after CalculateTax, so any TaxTotal the tax calculator writes
			// is included; e.g. SubTotal 100, shipping 10, handling 5 and tax 8 give Total 123.
			foreach (var orderForm in orderForms)
			{
				if (orderForm.StatusObj == OrderStatusEnum.Cancelled) { continue; }
			    // 允许对购物车在计算之前进行相关处理
				await PreCalculateOrderForm(orderGroup, orderForm);
				// 订单行处理
				foreach (var lineItem in orderForm.LineItems)
				{
					// This must finish before the sums below, because they read the ExtendPrice
					// that this call writes on each line.
					await _lineItemCalculator.RecalculateLineItem(lineItem);
				}
				// 计算合计
				orderForm.SubTotal = (decimal)orderForm.LineItems.Sum(x => x.ExtendPrice);
				// 计算税金
				orderForm.TaxTotal = (decimal)orderForm.LineItems.Sum(x => x.SaleTax);
                // 计算折扣
				orderForm.DiscountAmount = (decimal)orderForm.LineItems.Sum(x => x.LineItemDiscountAmount);
                // 计算税金
				await _taxCalculator.CalculateTax(orderForm);
				// 小计包含 商品总金额、配送费、快递费、销售税的总额
				orderForm.Total = orderForm.SubTotal + orderForm.ShippingTotal + orderForm.HandlingTotal + orderForm.TaxTotal;
			}
		}

		/// <summary>
		/// 完成购物车
		/// </summary>
		public virtual async Task RecalculateOrderFormCompleted(IOrderGroup orderGroup, IOrderForm orderForm)
		{
			await Task.Delay(0);
			// Counts every status from PartiallyCaptured upward, as the list version does.
			if (orderForm.StatusObj == OrderStatusEnum.Completed) { return; }
			// A form with no payments gets 0; e.g. a payment of 40 at PartiallyCaptured and one of
			// 60 at a lower status give 40.
			orderForm.CapturedPaymentTotal = orderForm.Payments.Where(x => x.StatusEnumObj >= PaymentStatusEnum.PartiallyCaptured).Sum(x => x.Amount);
		}

		/// <summary>
		/// 完成购物车
		/// </summary>
		public virtual async Task RecalculateOrderFormCompleted(IOrderGroup orderGroup, IEnumerable<IOrderForm> orderForms)
		{
			await Task.Delay(0);
			foreach (var f in orderForms)
			{
				// This applies the same rule as the single-form overload to each form in turn.
				if (f.StatusObj != OrderStatusEnum.Completed)
				{
					f.CapturedPaymentTotal = f.Payments.Where(x => x.StatusEnumObj >= PaymentStatusEnum.PartiallyCaptured).Sum(x => x.Amount);
				}
			}
		}

		/// <summary>
		/// 重算购物车钱前处理
		/// </summary>
		protected virtual async Task PreCalculateOrderForm(IOrderGroup orderGroup, IOrderForm orderForm)
		{
			// This hook is virtual and does nothing here, so a subclass can run work before a
			// form's lines are recalculated; Task.Delay(0) completes at once.
			await Task.Delay(0);
		}
	}
}
