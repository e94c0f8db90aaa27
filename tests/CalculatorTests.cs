/*
 * Checks the order calculators on order graphs built in memory: line, form and order totals and
 * status from RecalculateOrder, status from CalculateOrderStatus, payments created through the
 * order, captured totals from RecalculateOrderCompleted, and which cancelled or completed orders
 * and forms a pass skips. Each test that needs services builds its own TestHost and resolves the
 * calculator from it.
 */
using GALREVAN.OrderService.Business;
using GALREVAN.OrderService.Entities.Enums;
using Xunit;

namespace GALREVAN.OrderService.Tests
{
    public class CalculatorTests
    {
        private static OrderForm Form(string type, params OrderLineItem[] lineItems) =>
            new() { Name = type, Type = type, LineItemEntities = lineItems.ToList() };

        private static OrderPayment Payment(PaymentStatusEnum status, decimal amount) => new() { StatusEnumObj = status, Amount = amount };

        /// <summary>
        /// Every order gets a fresh Id and the type Order, and keeps its forms in the given order,
        /// which the status test relies on.
        /// </summary>
        private static OrderGroup Order(params OrderForm[] forms) => new() { Id = Guid.NewGuid(), Type = "Order", OrderFormEntities = forms.ToList() };

        [Fact]
        public async Task RecalculateOrderSetsLineAmountsFormTotalsOrderTotalAndStatus()
        {
            using var host = new TestHost();
            // Expected line amounts: 10 × 3 − 2 − 1 = 27 for the first line; the second gives 40,
            // which is ListPrice 20 × 2 rather than PlacedPrice 99 × 2.
            var main = Form("Default",
                new OrderLineItem { PlacedPrice = 10, Quantity = 3, LineItemDiscountAmount = 2, OrderLevelDiscountAmount = 1, SaleTax = 1.5 },
                new OrderLineItem { PlacedPrice = 99, ListPrice = 20, Quantity = 2, SaleTax = 0.5 });
            main.ShippingTotal = 5;
            main.HandlingTotal = 2;
            main.PaymentEntities = new List<OrderPayment> { Payment(PaymentStatusEnum.Pending, 40) };
            var extra = Form("Extra", new OrderLineItem { PlacedPrice = 7 });
            var order = Order(main, extra);

            await host.Get<IOrderCalculator>().RecalculateOrder(order);

            Assert.Equal(new[] { 27d, 40d }, main.LineItemEntities.Select(x => x.ExtendPrice));
            // SubTotal 67 = 27 + 40; TaxTotal 2 = 1.5 + 0.5; DiscountAmount 2 matches the first
            // line's LineItemDiscountAmount alone; Total 76 = 67 + shipping 5 + handling 2 + tax
            // 2.
            Assert.Equal((67m, 2m, 2m, 76m), (main.SubTotal, main.TaxTotal, main.DiscountAmount, main.Total));
            // The Extra form's only line has PlacedPrice 7 and no Quantity set in the test, yet
            // its total is expected to be 7, and 76 + 7 gives the order's 83.
            Assert.Equal(7m, extra.Total);
            Assert.Equal(83m, order.OrderFormsTotal);
            // A pending payment of 40 against a total of 76 leaves the order, its Default form and
            // every line of that form awaiting payment.
            Assert.Equal(OrderStatusEnum.AwaitingPayment, order.StatusEnumObj);
            Assert.Equal(OrderStatusEnum.AwaitingPayment, main.StatusObj);
            Assert.All(main.LineItemEntities, x => Assert.Equal(OrderStatusEnum.AwaitingPayment, x.OrderStatusObj));
        }

        /// <summary>
        /// The Default form has a total of 100 and one payment of the given status and amount: a
        /// full capture completes the order, a Success payment leaves it New, and a capture of 40
        /// makes it PartiallyPaid.
        /// </summary>
        [Theory]
        [InlineData(PaymentStatusEnum.Captured, 100, OrderStatusEnum.Completed)]
        [InlineData(PaymentStatusEnum.Success, 100, OrderStatusEnum.New)]
        [InlineData(PaymentStatusEnum.PartiallyCaptured, 40, OrderStatusEnum.PartiallyPaid)]
        public async Task OrderStatusFollowsThePaymentsOfTheDefaultForm(PaymentStatusEnum paymentStatus, int captured, OrderStatusEnum expected)
        {
            using var host = new TestHost();
            var form = Form("Default");
            form.Total = 100;
            form.CapturedPaymentTotal = captured;
            form.PaymentEntities = new List<OrderPayment> { Payment(paymentStatus, captured) };
            var order = Order(Form("Other"), form);
            // The Other form comes first and holds a pending payment, so the expected status shows
            // that the Default form's payments decide it, not the first form's.
            order.OrderFormEntities.First().PaymentEntities = new List<OrderPayment> { Payment(PaymentStatusEnum.Pending, 1) };

            // An order without payments ahead of it in the list must not stop the pass; it had no
            // Default form and keeps the one the pass made.
            var voucherOnly = Order(Form("Voucher"));
            await host.Get<IOrderStatusCalculator>().CalculateOrderStatus(new[] { voucherOnly, order });

            Assert.Equal(expected, order.StatusEnumObj);
            Assert.Equal(new[] { "Voucher", "Default" }, voucherOnly.OrderForms.Select(x => x.Type));
        }

        [Fact]
        public void PaymentsCreatedForTheOrderAreAddedToItsDefaultFormOnce()
        {
            var form = Form("Default");
            var order = Order(form);

            // The assertion needs the form's Payments to hold exactly these two results in call
            // order, although both calls go through the order.
            var first = order.GetOrCreatePayment(Guid.NewGuid());
            var second = order.GetOrCreateFirstPayment();

            Assert.Equal(new[] { first, second }, form.Payments);
        }

        [Fact]
        public async Task CompletedPassSumsCapturedPaymentsAndCompletesTheOrder()
        {
            using var host = new TestHost();
            var form = Form("Default");
            form.Total = 100;
            // Captured 70 plus Success 30 gives the expected 100; the Pending 50 is left out, and
            // 100 captured against a total of 100 completes the order.
            form.PaymentEntities = new List<OrderPayment> { Payment(PaymentStatusEnum.Captured, 70), Payment(PaymentStatusEnum.Success, 30), Payment(PaymentStatusEnum.Pending, 50) };
            var order = Order(form);

            await host.Get<IOrderCalculator>().RecalculateOrderCompleted(order);

            Assert.Equal(100m, form.CapturedPaymentTotal);
            Assert.Equal(OrderStatusEnum.Completed, order.StatusEnumObj);
        }

        [Fact]
        public async Task CancelledFormsAndOrdersAndCompletedOrdersAreSkippedButNotTheOthers()
        {
            using var host = new TestHost();
            var calculator = host.Get<IOrderCalculator>();
            var cancelledForm = Form("Old", new OrderLineItem { PlacedPrice = 1 });
            cancelledForm.StatusObj = OrderStatusEnum.Cancelled;
            var openForm = Form("Default", new OrderLineItem { PlacedPrice = 8, Quantity = 2 });
            var cancelled = Order(Form("Default", new OrderLineItem { PlacedPrice = 1 }));
            cancelled.StatusEnumObj = OrderStatusEnum.Cancelled;
            var open = Order(cancelledForm, openForm);

            // The cancelled order keeps a null OrderFormsTotal; in the open order the cancelled
            // form is totalled as 0 and the open form as 8 × 2 = 16, which alone makes up the
            // order's 16.
            await calculator.RecalculateOrder(new[] { cancelled, open });

            Assert.Null(cancelled.OrderFormsTotal);
            Assert.Equal((0m, 16m, 16m), (cancelledForm.Total, openForm.Total, open.OrderFormsTotal));

            var completed = Order(Form("Default"));
            completed.StatusEnumObj = OrderStatusEnum.Completed;
            completed.OrderFormEntities.Single().PaymentEntities = new List<OrderPayment> { Payment(PaymentStatusEnum.Captured, 5) };
            openForm.StatusObj = OrderStatusEnum.New;
            openForm.PaymentEntities = new List<OrderPayment> { Payment(PaymentStatusEnum.Captured, 9) };

            // The completed order's captured payment of 5 is not counted, so its form stays at 0,
            // while the open order's form sums its captured 9.
            await calculator.RecalculateOrderCompleted(new[] { completed, open });

            Assert.Equal((0m, 9m), (completed.OrderFormEntities.Single().CapturedPaymentTotal, openForm.CapturedPaymentTotal));
        }
    }
}
