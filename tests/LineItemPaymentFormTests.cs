/*
 * Tests the line item, payment and order form services against orders built the way the cart
 * builds them. NewOrder fills a cart, converts it, then reloads the order through IOrderService so
 * tests see stored forms and line item ids. Line items carry a Type metadata field that the query
 * and count tests select on. Payment tests check that saving or patching a payment changes the
 * order's status. They also check that stored payments come back on the reloaded order form.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Metadata.Models.Query;
using GALREVAN.OrderService.Business;
using GALREVAN.OrderService.Business.Models;
using GALREVAN.OrderService.Business.Payment;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.OrderService.Entities.Interfaces;
using Xunit;

namespace GALREVAN.OrderService.Tests
{
    public class LineItemPaymentFormTests
    {
        /// <summary>
        /// Application for every call; a fresh Guid in its place checks that queries stay inside
        /// one application.
        /// </summary>
        private static readonly Guid App = TestHost.ApplicationId;

        /// <summary>
        /// Each item is priced at 1000 and carries a Type metadata value, Order unless another is
        /// given.
        /// </summary>
        private static OrderLineItem Item(string itemId, string itemName, double quantity, string type = "Order") =>
            new() { ItemId = itemId, ItemName = itemName, Quantity = quantity, PlacedPrice = 1000, MetadataContentObjs = new() { new MetadataValue { FieldName = "Type", FieldValues = type } } };

        /// <summary>
        /// Sorted, comma-joined item ids, so results compare as one string whatever order they are
        /// returned in.
        /// </summary>
        private static string ItemIds(IEnumerable<ILineItem> lineItems) => string.Join(",", lineItems.Select(x => x.ItemId).OrderBy(x => x));

        /// <summary>
        /// An order made as the example makes it: items put in the cart, the cart converted.
        /// </summary>
        private static async Task<IOrderGroup> NewOrder(TestHost host, params OrderLineItem[] items)
        {
            // All items go into the cart in one call. The reload after conversion returns the
            // order with its forms and stored line item ids.
            var carts = host.Get<ICartService>();
            await carts.AddItemToCartAsync(App, items, host.User);
            var order = await carts.ConvertCartToOrder(App, host.User);
            return await host.Get<IOrderService>().FindAsync(App, new OrderId(order.Id));
        }

        /// <summary>
        /// A 500 Bank payment on the order's first form. ApplicationId is set on the payment itself
        /// because this SaveAsync overload takes no application argument.
        /// </summary>
        private static async Task<IPayment> NewPayment(TestHost host, IOrderGroup order, PaymentStatusEnum status) =>
            await host.Get<IPaymentService>().SaveAsync(new OrderPayment { ApplicationId = App, OrderId = order.Id, OrderFormId = order.OrderForms.First().OrderFormId, Amount = 500, PaymentMethodName = "Bank", StatusEnumObj = status }, host.User);

        [Fact]
        public async Task LineItemsAreReadByIdIdsOrderAndPage()
        {
            using var host = new TestHost();
            var order = await NewOrder(host, Item("A", "Hosting", 2), Item("B", "Domain", 1));
            var lines = host.Get<IOrderLineItemService>();
            var a = order.OrderForms.Single().LineItems.Single(x => x.ItemId == "A");

            // Finds a single line by its LineItemId.
            Assert.Equal("Hosting", (await lines.FindAsync(App, a.LineItemId)).ItemName);
            Assert.Equal("A,B", ItemIds(await lines.GetAllByIdsAsync(App, order.OrderForms.Single().LineItems.Select(x => x.LineItemId).ToList())));
            Assert.Equal("A,B", ItemIds(await lines.GetByOrderAsync(App, order.Id)));
            // Descending ItemId order gives B then A, so page 2 of size 1 holds A. TotalRecords
            // still counts both lines.
            var page = await lines.GetAllAsync(App, new OrderLineItemQueryModel { OrderId = order.Id, Sort = "-ItemId", PageSize = 1, CurrentPage = 2 });
            Assert.Equal(2, page.TotalRecords);
            Assert.Equal("A", ItemIds(page.Content));
        }

        [Fact]
        public async Task LineItemQueryAppliesEachFilterWithinTheApplication()
        {
            using var host = new TestHost();
            // B has Type Cart and is set to Paid below; A keeps Type Order and its status from
            // conversion.
            var order = await NewOrder(host, Item("A", "Hosting plan", 2), Item("B", "Domain", 1, "Cart"));
            var lines = host.Get<IOrderLineItemService>();
            var b = order.OrderForms.Single().LineItems.Single(x => x.ItemId == "B");
            await lines.PatchUpdateAsync(App, new OrderLineItemPatchUpdateModel { LineItemId = b.LineItemId, OrderId = order.Id, StatusObj = OrderStatusEnum.Paid }, host.User.UserId);
            async Task<string> Query(OrderLineItemQueryModel query) => ItemIds((await lines.GetAllAsync(App, query)).Content);

            // Full-text search ignores case: HOSTING finds "Hosting plan".
            Assert.Equal("A", await Query(new OrderLineItemQueryModel { FullTextSearch = "HOSTING" }));
            // List search matches part of a name: "main" occurs inside "Domain".
            Assert.Equal("B", await Query(new OrderLineItemQueryModel { ListTextSearch = new() { "main" } }));
            // Item id and form id filters are combined.
            Assert.Equal("B", await Query(new OrderLineItemQueryModel { ListItemId = new() { "B" }, OrderFormId = b.OrderFormId }));
            // Only B was patched to Paid.
            Assert.Equal("B", await Query(new OrderLineItemQueryModel { OrderStatusObj = OrderStatusEnum.Paid }));
            // A is returned for New or Cancelled while B, now Paid, is not.
            Assert.Equal("A", await Query(new OrderLineItemQueryModel { ListOrderStatusObj = new() { OrderStatusEnum.New, OrderStatusEnum.Cancelled } }));
            // The metadata filter compares Type with lower-case "order" and returns A, whose Type
            // is "Order", so the text comparison ignores case. B's Type Cart does not match.
            Assert.Equal("A", await Query(new OrderLineItemQueryModel
            {
                OrderId = order.Id,
                MetaDataQueries = new() { new MetadataFilterQuery { Filters = new() { new MetadataFilterObject { FieldName = "Type", Compare = new() { new CompareModel { FieldValues = "order", FieldOperator = "EQ", DataType = "TEXT" } } } } } }
            }));
            // An unknown application sees no lines.
            Assert.Empty((await lines.GetAllAsync(Guid.NewGuid(), new OrderLineItemQueryModel())).Content);
        }

        [Fact]
        public async Task CountByItemIdListsLinesOfTheOrderTypeWithOrderNumberAndName()
        {
            using var host = new TestHost();
            // C has Type Cart; A and B keep Type Order.
            var order = await NewOrder(host, Item("A", "Hosting", 2), Item("B", "Domain", 1), Item("C", "SSL", 4, "Cart"));
            var lines = host.Get<IOrderLineItemService>();

            // Asks for A and C under Type Order. C is dropped by its Cart type, and B was not
            // asked for.
            var counts = (await lines.CountByItemIdAsync(App, "Order", new() { "A", "C" })).ToList();

            var a = Assert.Single(counts);
            // Each entry carries the line's own quantity together with its order's id, number and
            // name.
            Assert.Equal(("A", "Hosting", 2d, order.Id), (a.ItemId, a.ItemName, a.Quantity, a.OrderId));
            Assert.Equal(order.OrderNumber, a.OrderNumber);
            Assert.Equal(order.Name, a.OrderName);
            // No line has Type Wishlist, so the result is empty.
            Assert.Empty(await lines.CountByItemIdAsync(App, "Wishlist", new() { "A" }));
        }

        [Fact]
        public async Task LineItemIsSavedPatchedAndDeleted()
        {
            using var host = new TestHost();
            var order = await NewOrder(host, Item("A", "Hosting", 2));
            var form = order.OrderForms.Single();
            var lines = host.Get<IOrderLineItemService>();

            // Adds a new line to the existing form; the save assigns it a LineItemId.
            var saved = await lines.SaveAsync(App, new OrderLineItem { OrderId = order.Id, OrderFormId = form.OrderFormId, ItemId = "S", ItemName = "SSL", Description = "cert", Quantity = 1, PlacedPrice = 50 }, host.User.UserId);
            Assert.NotEqual(Guid.Empty, saved.LineItemId);
            var stored = await lines.FindAsync(App, saved.LineItemId);
            stored.Quantity = 3;
            // Saving the found line again keeps its id, so it updates rather than adds a line.
            Assert.Equal(saved.LineItemId, (await lines.SaveAsync(App, stored, host.User.UserId)).LineItemId);
            Assert.Equal(3, (await lines.FindAsync(App, saved.LineItemId)).Quantity);

            // The patch gives only Quantity; the next assertion shows the other fields keep their
            // saved values.
            await lines.PatchUpdateAsync(App, new OrderLineItemPatchUpdateModel { LineItemId = saved.LineItemId, OrderId = order.Id, Quantity = 5 }, host.User.UserId);
            var patched = await lines.FindAsync(App, saved.LineItemId);
            Assert.Equal((5d, "S", "SSL", "cert", 50d, form.OrderFormId), (patched.Quantity, patched.ItemId, patched.ItemName, patched.Description, patched.PlacedPrice, patched.OrderFormId));

            // The delete returns the one line it removed.
            Assert.Equal(saved.LineItemId, Assert.Single(await lines.DeleteAsync(App, new[] { saved.LineItemId }, host.User.UserId)).LineItemId);
            Assert.Null(await lines.FindAsync(App, saved.LineItemId));
            // Only the line from the cart remains on the order.
            Assert.Equal("A", ItemIds(await lines.GetByOrderAsync(App, order.Id)));
        }

        [Fact]
        public async Task PaymentIsSavedNewThenExistingAndTheOrderFollows()
        {
            using var host = new TestHost();
            var order = await NewOrder(host, Item("A", "Hosting", 2));
            var payments = host.Get<IPaymentService>();
            var orders = host.Get<IOrderService>();

            // A Pending payment moves the order to Pending.
            var payment = await NewPayment(host, order, PaymentStatusEnum.Pending);
            Assert.Equal(OrderStatusEnum.Pending, (await orders.FindAsync(App, new OrderId(order.Id))).StatusEnumObj);
            var found = await payments.FindAsync(App, payment.PaymentId);
            Assert.Equal((500m, "Bank"), (found.Amount, found.PaymentMethodName));

            // Status, transaction and customer change on the found payment before it is saved
            // again.
            found.StatusEnumObj = PaymentStatusEnum.Success;
            found.TransactionId = "TX-1";
            found.CustomerId = "C-2";
            // Saving the found payment again keeps its PaymentId and takes the new customer id.
            var resaved = await payments.SaveAsync(App, found, host.User);
            Assert.Equal((payment.PaymentId, "C-2"), (resaved.PaymentId, resaved.CustomerId));
            var paid = await orders.FindAsync(App, new OrderId(order.Id));
            // Success moves the order to Paid, and the form still holds a single payment with the
            // updated fields.
            Assert.Equal(OrderStatusEnum.Paid, paid.StatusEnumObj);
            var stored = Assert.Single(paid.OrderForms.Single().Payments);
            Assert.Equal((PaymentStatusEnum.Success, "TX-1", "C-2"), (stored.StatusEnumObj, stored.TransactionId, stored.CustomerId));
            // The factory returns null for a null entity instead of throwing.
            Assert.Null(await host.Get<IOrderPaymentFactory>().ConvertEntityToOrderPayment((Entities.BaseOrderFormPaymentEntity)null));

            // Without ApplicationId on the payment, the single-argument SaveAsync throws
            // ArgumentException with this message.
            var error = await Assert.ThrowsAsync<ArgumentException>(() => payments.SaveAsync(new OrderPayment { OrderId = order.Id }, host.User));
            Assert.Equal("ApplicationIdCannotBeEmpty", error.Message);
        }

        /// <summary>
        /// Each case saves one payment with the given status and expects the matching order status.
        /// </summary>
        [Theory]
        [InlineData(PaymentStatusEnum.Success, OrderStatusEnum.Paid)]
        [InlineData(PaymentStatusEnum.Cancelled, OrderStatusEnum.Cancelled)]
        public async Task OrderStatusFollowsThePaymentStatus(PaymentStatusEnum paymentStatus, OrderStatusEnum orderStatus)
        {
            using var host = new TestHost();
            var order = await NewOrder(host, Item("A", "Hosting", 2));

            await NewPayment(host, order, paymentStatus);

            Assert.Equal(orderStatus, (await host.Get<IOrderService>().FindAsync(App, new OrderId(order.Id))).StatusEnumObj);
        }

        [Fact]
        public async Task PaymentPatchWithoutCreateIfNewerChangesGivenFieldsOfExistingOnly()
        {
            using var host = new TestHost();
            var order = await NewOrder(host, Item("A", "Hosting", 2));
            var payment = await NewPayment(host, order, PaymentStatusEnum.Pending);
            await host.Get<IOrderService>().FindAsync(App, new OrderId(order.Id));
            var payments = host.Get<IPaymentService>();
            var unknown = Guid.NewGuid();

            // With false as the second argument, the unknown PaymentId is not created, so only the
            // existing payment comes back.
            var patched = await payments.PatchUpdateAsync(App, new[]
            {
                new OrderPaymentPatchUpdateModel { OrderId = order.Id, PaymentId = payment.PaymentId, TransactionId = "TX-1", StatusEnumObj = PaymentStatusEnum.Captured },
                new OrderPaymentPatchUpdateModel { OrderId = order.Id, PaymentId = unknown, TransactionId = "TX-2" },
            }, false, host.User);

            Assert.Equal(payment.PaymentId, Assert.Single(patched).PaymentId);
            Assert.Null(await payments.FindAsync(App, unknown));
            var stored = Assert.Single((await host.Get<IOrderService>().FindAsync(App, new OrderId(order.Id))).OrderForms.Single().Payments);
            // Method name and amount keep their saved values because the patch left them unset.
            Assert.Equal(("TX-1", PaymentStatusEnum.Captured, "Bank", 500m), (stored.TransactionId, stored.StatusEnumObj, stored.PaymentMethodName, stored.Amount));
        }

        [Fact]
        public async Task PaymentPatchCreatesAnUnknownPaymentByDefault()
        {
            using var host = new TestHost();
            var order = await NewOrder(host, Item("A", "Hosting", 2));
            var payments = host.Get<IPaymentService>();
            var id = Guid.NewGuid();

            // This single-item overload, without the flag, creates the payment under the given id
            // when none exists.
            var created = await payments.PatchUpdateAsync(App, new OrderPaymentPatchUpdateModel { OrderId = order.Id, PaymentId = id, TransactionId = "TX-3", Amount = 120, StatusEnumObj = PaymentStatusEnum.Success }, host.User);

            Assert.Equal(id, created.PaymentId);
            var stored = await payments.FindAsync(App, id);
            // The created payment is stored under the order given in the model and under App.
            Assert.Equal((order.Id, "TX-3", 120m, PaymentStatusEnum.Success, App), (stored.OrderId, stored.TransactionId, stored.Amount, stored.StatusEnumObj, stored.ApplicationId));
        }

        [Fact]
        public async Task OrderFormIsSavedWithItsLinesAndPaymentsAndTheOrderReloads()
        {
            using var host = new TestHost();
            var order = await NewOrder(host, Item("A", "Hosting", 2));
            // A new form without an OrderFormId, holding one line and one payment; saving it adds
            // a second form to the order.
            var form = new OrderForm
            {
                ApplicationId = App, OrderId = order.Id, Name = "Addon", Type = "Addon",
                LineItemEntities = new List<OrderLineItem> { Item("X", "Backup", 3) },
                PaymentEntities = new List<OrderPayment> { new() { Amount = 30, PaymentMethodName = "Card", StatusEnumObj = PaymentStatusEnum.Pending } },
            };

            var saved = await host.Get<IOrderFormService>().SaveAsync(App, form, host.User);

            Assert.Equal("Addon", saved.Type);
            var reloaded = await host.Get<IOrderService>().FindAsync(App, new OrderId(order.Id));
            // The cart's form and the new one.
            Assert.Equal(2, reloaded.OrderForms.Count());
            var addon = reloaded.OrderForms.Single(x => x.OrderFormId == saved.OrderFormId);
            Assert.Equal("X", ItemIds(addon.LineItems));
            Assert.Equal(30m, Assert.Single(addon.Payments).Amount);
        }

        [Fact]
        public async Task SavingAStoredOrderFormAgainUpdatesItInPlace()
        {
            using var host = new TestHost();
            var order = await NewOrder(host, Item("A", "Hosting", 2));
            var stored = order.OrderForms.Single();
            var line = stored.LineItems.Single();
            // Uses the stored OrderFormId and LineItemId, so the save updates the form and its
            // line in place rather than adding new ones.
            var form = new OrderForm
            {
                ApplicationId = App, OrderId = order.Id, OrderFormId = stored.OrderFormId, Name = "Main", Type = "Gift",
                LineItemEntities = new List<OrderLineItem> { new() { LineItemId = line.LineItemId, ItemId = "A", ItemName = "Hosting", Quantity = 6 } },
            };

            Assert.Equal("Gift", (await host.Get<IOrderFormService>().SaveAsync(App, form, host.User)).Type);

            var reloaded = Assert.Single((await host.Get<IOrderService>().FindAsync(App, new OrderId(order.Id))).OrderForms);
            Assert.Equal((stored.OrderFormId, "Main", "Gift"), (reloaded.OrderFormId, reloaded.Name, reloaded.Type));
            var reloadedLine = Assert.Single(reloaded.LineItems);
            // The line keeps its id and now has quantity 6 in place of the 2 from the cart.
            Assert.Equal((line.LineItemId, 6d), (reloadedLine.LineItemId, reloadedLine.Quantity));
        }
    }
}
