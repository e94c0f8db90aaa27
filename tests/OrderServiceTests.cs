/*
 * Tests the order service's writes and lookups, each test on a fresh TestHost so no store or cache
 * is shared. NewOrder and NewForm build an order with one billing address and, by default, a
 * single "Default" form holding one line item and one payment. SaveOrder saves that order with its
 * details through the service and reads it back, and most tests start from that result. The tests
 * then change or query the order through the service, and sometimes check the repository or the
 * database context directly. Expected failures are checked through the ArgumentException message,
 * such as "OrderNotFound".
 */
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.Framework.Business;
using GALREVAN.OrderService.Business;
using GALREVAN.OrderService.Business.Models;
using GALREVAN.OrderService.DB;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.OrderService.Entities.Interfaces;
using Xunit;

namespace GALREVAN.OrderService.Tests
{
    /// <summary>
    /// The order service: saving, finding, patching and deleting orders and their parts, and the save,
    /// cache and delete rules they rest on.
    /// </summary>
    public class OrderServiceTests
    {
        private static readonly Guid App = TestHost.ApplicationId;

        /// <summary>
        /// If no forms are passed, the order gets one "Default" form with SKU-1. Passing forms
        /// replaces that default rather than adding to it.
        /// </summary>
        internal static OrderGroup NewOrder(string customerId, string name = "Order", params OrderForm[] forms) => new()
        {
            Type = "Order", Name = name, CustomerId = customerId, CustomerName = "Customer " + customerId,
            AddressEntities = new List<OrderAddress> { new() { Name = "BillingAddress", Line1 = "1 Main st" } },
            OrderFormEntities = forms.Length > 0 ? forms.ToList() : new List<OrderForm> { NewForm("Default", "SKU-1") },
        };

        /// <summary>
        /// A line of quantity 2 at 100 gives 200, and the single approved payment is also 200. The
        /// transaction id repeats the item id, which lets tests tell payments apart after a
        /// replace.
        /// </summary>
        private static OrderForm NewForm(string type, string itemId) => new()
        {
            Type = type, Name = type,
            LineItemEntities = new List<OrderLineItem> { new() { ItemId = itemId, ItemName = itemId, Quantity = 2, PlacedPrice = 100 } },
            PaymentEntities = new List<OrderPayment> { new() { Amount = 200, StatusEnumObj = PaymentStatusEnum.Approved, PaymentMethodName = "Card", TransactionId = "T-" + itemId } },
        };

        /// <summary>
        /// Saves a new order with all its details, as a host would, and reads it back.
        /// </summary>
        private static async Task<IOrderGroup> SaveOrder(TestHost host, string customerId = null)
        {
            var service = host.Get<IOrderService>();
            // The true argument saves forms, lines, payments and addresses along with the header.
            // Without a customer id, the host user's own id is used.
            var saved = await service.SaveAsync(App, NewOrder(customerId ?? host.User.UserId.ToString()), true, host.User);
            // The true argument on FindAsync asks for the order read back with its parts.
            return await service.FindAsync(App, saved.Id, true);
        }

        [Fact]
        public async Task SaveOrder_WithAndWithoutDetails()
        {
            // The using ends this host, with its store, when the test finishes.
            using var host = new TestHost();
            var service = host.Get<IOrderService>();

            var order = await SaveOrder(host);
            var form = Assert.Single(order.OrderForms);
            Assert.StartsWith("PO", order.OrderNumber);
            // The form takes the order's generated number.
            Assert.Equal(order.OrderNumber, form.OrderNumber);
            Assert.Equal("SKU-1", Assert.Single(form.LineItems).ItemId);
            Assert.Equal(200, Assert.Single(form.Payments).Amount);
            Assert.Equal("1 Main st", Assert.Single(order.Addresses).Line1);

            // This overload saves only the header. The order still gets a "PO" number, but its
            // forms and address are not stored.
            var header = await service.SaveAsync(App, NewOrder("c2", "Header only"), host.User);
            var found = await service.FindAsync(App, header.Id);
            Assert.Equal("Header only", found.Name);
            Assert.StartsWith("PO", found.OrderNumber);
            Assert.Empty(found.OrderForms);
            Assert.Empty(found.Addresses);

            // A form sent without a type becomes "Default" and keeps its id when saved again.
            var untyped = await service.SaveAsync(App, NewOrder("c3", "Untyped", new OrderForm { Name = "Main" }), true, host.User);
            var read = await service.FindAsync(App, untyped.Id, true);
            var formId = read.OrderForms.Single().OrderFormId;
            // Saving the read-back order again must update its form, not add a new one.
            await service.SaveAsync(App, read, true, host.User);
            Assert.Equal(formId, (await service.FindAsync(App, untyped.Id, true)).OrderForms.Single().OrderFormId);
        }

        [Fact]
        public async Task FindOrderAndItsParts()
        {
            using var host = new TestHost();
            var service = host.Get<IOrderService>();
            var saved = await SaveOrder(host);
            // The explicit conversion to OrderId selects the lookup overloads that take that type
            // rather than a Guid.
            var id = (OrderId)saved.Id;

            var order = await service.FindAsync(App, id);
            var form = order.OrderForms.Single();
            var line = form.LineItems.Single();
            var payment = form.Payments.Single();
            var address = order.Addresses.Single();

            // An order can also be found by its number string.
            Assert.Equal(saved.Id, (await service.FindAsync(App, order.OrderNumber)).Id);
            Assert.Single((await service.FindByUserAsync(App, saved.Id, host.User)).OrderForms);
            // The false argument asks for the order without details, so only the header is
            // compared.
            Assert.Equal(order.Name, (await service.FindByUserAsync(App, saved.Id, false, host.User)).Name);
            Assert.Single((await service.FindOrderGroupDetailAsync(App, saved.Id)).OrderForms.Single().LineItems);
            // The same order id under another application id is not found, so lookups are scoped
            // by application.
            Assert.Null(await service.FindOrderGroupDetailAsync(Guid.NewGuid(), saved.Id));
            Assert.Equal("Default", (await service.FindOrderFormAsync(App, id, form.OrderFormId)).Type);
            Assert.Equal(form.OrderFormId, (await service.FindByTypeAsync(App, id, "Default")).OrderFormId);
            Assert.Equal("SKU-1", (await service.FindOrderLineItemAsync(App, id, form.OrderFormId, line.LineItemId)).ItemId);
            Assert.Equal("1 Main st", (await service.FindOrderAddressAsync(App, id, address.OrderAddressId)).Line1);
            Assert.Equal(200, (await service.FindOrderPaymentAsync(App, id, form.OrderFormId, payment.PaymentId)).Amount);
            // A payment can be found by its id alone, and it carries the id of its order.
            Assert.Equal(saved.Id, (await service.FindOrderPaymentAsync(App, payment.PaymentId)).OrderId);
            var formByPayment = await service.FindOrderFormByPaymentAsync(App, payment.PaymentId);
            Assert.Equal(form.OrderFormId, formByPayment.OrderFormId);
            Assert.Single(formByPayment.LineItems);

            // An unknown id returns null, while an unknown number or another user's order throws
            // "OrderNotFound".
            Assert.Null(await service.FindAsync(App, Guid.NewGuid()));
            var other = new RequestUser { UserId = Guid.NewGuid() };
            Assert.Equal("OrderNotFound", (await Assert.ThrowsAsync<ArgumentException>(() => service.FindByUserAsync(App, saved.Id, other))).Message);
            Assert.Equal("OrderNotFound", (await Assert.ThrowsAsync<ArgumentException>(() => service.FindAsync(App, "PO-NONE"))).Message);
        }

        [Fact]
        public async Task SaveAndRemoveOrderForms()
        {
            using var host = new TestHost();
            var service = host.Get<IOrderService>();
            var order = await SaveOrder(host);
            var id = (OrderId)order.Id;
            // The extra form sets OrderId and ApplicationId itself and carries one line item with
            // no quantity or price.
            var extra = new OrderForm { Type = "Extra", OrderId = order.Id, ApplicationId = App, LineItemEntities = new List<OrderLineItem> { new() { ItemId = "SKU-X" } } };

            // The added form is returned with the order's id, and the order now has two forms.
            var saved = Assert.Single(await service.SaveOrderFormsAsync(App, id, new IOrderForm[] { extra }, host.User));
            Assert.Equal(order.Id, saved.OrderId);
            Assert.Equal(2, (await service.GetOrderFormsAsync(App, id)).Count());

            // Forms can be removed by id or, as the next call shows, by type. Each call returns
            // the removed form.
            Assert.Equal("Extra", (await service.RemoveOrderFormAsync(App, id, saved.OrderFormId, host.User)).Type);
            Assert.Equal("Default", (await service.RemoveOrderFormAsync(App, id, "Default", host.User)).Type);
            Assert.Empty(await service.GetOrderFormsAsync(App, id));
            // Removing the forms also removes their line items from the database.
            Assert.Empty(host.Get<OrderServiceDbContext>().BaseOrderLineItems.Where(x => x.OrderId == order.Id));
        }

        [Fact]
        public async Task SaveOrderAddresses()
        {
            using var host = new TestHost();
            var service = host.Get<IOrderService>();
            var order = await SaveOrder(host);

            // The new address is added next to the billing address and linked to the order.
            var saved = Assert.Single(await service.SaveOrderAddressesAsync(App, order.Id, new IOrderAddress[] { new OrderAddress { Name = "Shipping", Line1 = "2 Side st", IsSync = true } }, host.User));
            Assert.Equal(order.Id, saved.OrderId);
            Assert.True((await service.FindOrderAddressAsync(App, order.Id, saved.OrderAddressId)).IsSync);
            Assert.Equal(new[] { "1 Main st", "2 Side st" }, (await service.GetOrderAddressesAsync(App, order.Id)).Select(x => x.Line1).OrderBy(x => x));
            // Adding an address to an unknown order throws before anything is stored.
            Assert.Equal("OrderNotFound", (await Assert.ThrowsAsync<ArgumentException>(() =>
                service.SaveOrderAddressesAsync(App, Guid.NewGuid(), new IOrderAddress[] { new OrderAddress() }, host.User))).Message);
        }

        [Fact]
        public async Task SaveOrderLineItems()
        {
            using var host = new TestHost();
            var service = host.Get<IOrderService>();
            var order = await SaveOrder(host);
            var formId = order.OrderForms.Single().OrderFormId;

            // The new line is linked to both the order and the form, and the form now has two
            // lines.
            var saved = Assert.Single(await service.SaveOrderLineItemAsync(App, order.Id, formId, new ILineItem[] { new OrderLineItem { ItemId = "SKU-2", Quantity = 3 } }, host.User));
            Assert.Equal((order.Id, formId), (saved.OrderId, saved.OrderFormId));
            Assert.Equal(new[] { "SKU-1", "SKU-2" }, (await service.GetOrderLineItemsAsync(App, order.Id, formId)).Select(x => x.ItemId).OrderBy(x => x));
            // An unknown form id throws "OrderFormNotFound".
            Assert.Equal("OrderFormNotFound", (await Assert.ThrowsAsync<ArgumentException>(() =>
                service.SaveOrderLineItemAsync(App, order.Id, Guid.NewGuid(), new ILineItem[] { new OrderLineItem() }, host.User))).Message);
        }

        [Fact]
        public async Task SaveOrderPayments()
        {
            using var host = new TestHost();
            var service = host.Get<IOrderService>();
            var order = await SaveOrder(host);
            var formId = order.OrderForms.Single().OrderFormId;

            var saved = Assert.Single(await service.SaveOrderPaymentsAsync(App, order.Id, formId, new IPayment[] { new OrderPayment { Amount = 50, PaymentMethodName = "Bank" } }, host.User));
            // The new payment takes its customer id from the order.
            Assert.Equal(order.CustomerId, saved.CustomerId);
            Assert.Equal(new[] { 50m, 200m }, (await service.GetOrderPaymentsAsync(App, order.Id, formId)).Select(x => x.Amount).OrderBy(x => x));
            // Adding a payment does not change the order's existing number.
            Assert.Equal(order.OrderNumber, (await service.FindAsync(App, order.Id)).OrderNumber);

            // Replacing the form's payments updates a matched one in place and drops the others.
            var again = new OrderPayment { PaymentId = saved.PaymentId, Amount = 60, PaymentMethodName = "Bank" };
            // The true argument replaces the form's payments. It is called by a different user.
            await service.SaveOrderPaymentsAsync(App, order.Id, formId, new IPayment[] { again }, true, new RequestUser { UserId = Guid.NewGuid() });
            var payments = host.Get<IOrderPaymentRepository>();
            var stored = Assert.Single(await payments.GetByOrderAsync(App, order.Id));
            // The updated payment keeps the host user as its creator, even though another user
            // made this call.
            Assert.Equal((60m, host.User.UserId), (stored.Amount, stored.CreatedByUserId));
            // Passing null as the payment list to the repository returns nothing and removes every
            // payment of the order.
            Assert.Empty(await payments.SaveAsync(App, (OrderId)order.Id, null, host.User.UserId));
            Assert.Empty(await payments.GetByOrderAsync(App, order.Id));
        }

        [Fact]
        public async Task PatchOrderAndItsParts()
        {
            using var host = new TestHost();
            var service = host.Get<IOrderService>();
            var order = await SaveOrder(host);
            var id = (OrderId)order.Id;
            var form = order.OrderForms.Single();

            // Type is sent again with the patch. The patch changes the name and status and leaves
            // the order number as it was.
            var patched = await service.PatchUpdateAsync(App, new OrderPatchRequestModel { Id = order.Id, Type = "Order", Name = "Renamed", StatusEnumObj = OrderStatusEnum.Paid }, host.User);
            Assert.Equal(("Renamed", OrderStatusEnum.Paid, order.OrderNumber), (patched.Name, patched.StatusEnumObj, patched.OrderNumber));
            // Each part patch returns the patched rows. Only the fields set on the patch model are
            // checked.
            Assert.Equal(999, Assert.Single(await service.PatchUpdateOrderFormAsync(App, id, new[] { new OrderFormPatchUpdateModel { OrderFormId = form.OrderFormId, Total = 999 } }, host.User)).Total);
            Assert.Equal(7, Assert.Single(await service.PatchUpdateOrderLineItemAsync(App, id, new[] { new OrderLineItemPatchUpdateModel { LineItemId = form.LineItems.Single().LineItemId, Quantity = 7 } }, host.User)).Quantity);
            Assert.Equal("Patched st", Assert.Single(await service.PatchUpdateOrderAddressesByOrderAsync(App, id, new[] { new OrderAddressPatchUpdateModel { OrderAddressId = order.Addresses.Single().OrderAddressId, Line1 = "Patched st" } }, host.User)).Line1);
            // A large amount, 12345678, is kept exactly as a decimal, together with the patched
            // description, invoice number and customer id.
            var payment = Assert.Single(await service.PatchUpdateOrderPaymentsByOrderAsync(App, id, new[] { new OrderPaymentPatchUpdateModel { PaymentId = form.Payments.Single().PaymentId, Description = "patched", Amount = 12345678, InvoiceNumber = "INV-B", CustomerId = "C-B" } }, host.User));
            Assert.Equal(("patched", 12345678m, "INV-B", "C-B"), (payment.Description, payment.Amount, payment.InvoiceNumber, payment.CustomerId));
            // Patching an unknown order through the service throws "OrderNotFound".
            Assert.Equal("OrderNotFound", (await Assert.ThrowsAsync<ArgumentException>(() =>
                service.PatchUpdateAsync(App, new OrderPatchRequestModel { Id = Guid.NewGuid(), Type = "Order" }, host.User))).Message);
            // The repository itself adds an unknown order, under the application.
            var repository = host.Get<IOrderGroupRepository>();
            // Unlike the service, the repository adds an order that does not exist and returns it.
            var added = Assert.Single(await repository.PatchUpdateAsync(App, new[] { new OrderPatchRequestModel { Id = Guid.NewGuid(), Type = "Order", Name = "Added" } }, host.User.UserId));
            Assert.Equal("Added", (await repository.FindAsync(App, added.Id)).Name);
        }

        [Fact]
        public async Task DeleteOrder_RemovesAllPartsAndReturnsIt()
        {
            using var host = new TestHost();
            var service = host.Get<IOrderService>();
            var order = await SaveOrder(host);
            // A second order is kept to show that the delete removes only the first order's rows.
            var kept = await SaveOrder(host);

            // The delete returns the removed order with its id, number and name.
            var deleted = await service.DeleteAsync(App, order.Id, host.User);
            Assert.Equal((order.Id, order.OrderNumber, order.Name), (deleted.Id, deleted.OrderNumber, deleted.Name));
            Assert.Null(await service.FindAsync(App, order.Id));
            var db = host.Get<OrderServiceDbContext>();
            // For each table, only rows of the kept order remain.
            Assert.Equal(new[] { kept.Id }, db.BaseOrders.Select(x => x.Id).ToList());
            Assert.Equal(new[] { kept.Id }, db.BaseOrderForms.Select(x => x.OrderId).ToList());
            Assert.Equal(new[] { kept.Id }, db.BaseOrderLineItems.Select(x => x.OrderId).ToList());
            Assert.Equal(new[] { kept.Id }, db.BaseOrderAddresses.Select(x => x.OrderId).ToList());
            Assert.Equal(new[] { kept.Id }, db.BaseOrderFormPayments.Select(x => x.OrderId).ToList());
            // Deleting the same order twice throws "OrderNotFound" from the service.
            Assert.Equal("OrderNotFound", (await Assert.ThrowsAsync<ArgumentException>(() => service.DeleteAsync(App, order.Id, host.User))).Message);
            // The repository is built from the scope's services, not resolved through its
            // interface. Its delete returns null for an order that is already gone.
            Assert.Null(await ActivatorUtilities.CreateInstance<EfOrderGroupRepository>(host.Scope.ServiceProvider).DeleteAsync(App, order.Id, host.User.UserId));
        }

        [Fact]
        public async Task QueryPayments_AllAndByUser()
        {
            using var host = new TestHost();
            var service = host.Get<IOrderService>();
            var mine = await SaveOrder(host);
            // Both orders are saved by host.User, and only the customer differs. Only one comes
            // back by user, so that filter cannot be matching on the order's creator.
            await SaveOrder(host, "someone-else");

            Assert.Equal(2, (await service.GetAllPaymentsAsync(App, new OrderPaymentQueryModel())).TotalRecords);
            // Both payments are Approved. With the status list set, the single Failed status does
            // not exclude them, so both are still counted.
            Assert.Equal(2, (await service.GetAllPaymentsAsync(App, new OrderPaymentQueryModel { StatusEnumObj = PaymentStatusEnum.Failed, StatusEnumObjs = new() { PaymentStatusEnum.Approved } })).TotalRecords);
            var page = await service.GetAllUserPaymentsAsync(App, new OrderPaymentQueryModel(), host.User);
            Assert.Equal(mine.Id, Assert.Single(page.Content).OrderId);
        }

        [Fact]
        public async Task GetOrCreateOrderNumber()
        {
            using var host = new TestHost();
            var service = host.Get<IOrderService>();

            var first = await service.GetOrCreateOrderNumber(App, new OrderGroup());
            var second = await service.GetOrCreateOrderNumber(App, new OrderGroup());
            Assert.Matches("^PO[0-9]+$", first);
            // Example: if the first number is PO41, the next one is PO42. The numbers are
            // consecutive within one store.
            Assert.Equal(long.Parse(first[2..]) + 1, long.Parse(second[2..]));
            // An order that already has a number keeps it.
            Assert.Equal("PO-KEEP", await service.GetOrCreateOrderNumber(App, new OrderGroup { OrderNumber = "PO-KEEP" }));
        }

        [Theory]
        [InlineData("Order", "ORD-7", "ORD-7")]
        [InlineData("Cart", null, null)]
        public async Task Save_NumbersOnlyANewOrderWithoutNumber_AndItsFormsTakeIt(string type, string number, string expected)
        {
            using var host = new TestHost();
            var service = host.Get<IOrderService>();
            var input = NewOrder("c1");
            input.Type = type;
            // The cart row keeps a null number, while the order row supplies its own number,
            // "ORD-7".
            input.OrderNumber = number;
            var other = NewForm("Other", "SKU-9");
            other.OrderNumber = "OWN-1";
            input.OrderFormEntities = input.OrderFormEntities.Append(other).ToList();

            // The true argument saves the forms too, so both forms can be checked after the save.
            var saved = await service.FindAsync(App, (await service.SaveAsync(App, input, true, host.User)).Id);
            Assert.Equal(expected, saved.OrderNumber);
            // The Default form takes whatever number the order ends with, so it is null for the
            // cart.
            Assert.Equal(saved.OrderNumber, saved.OrderForms.Single(x => x.Type == "Default").OrderNumber);
            // A form that brings its own number keeps it.
            Assert.Equal("OWN-1", saved.OrderForms.Single(x => x.Type == "Other").OrderNumber);
        }

        [Fact]
        public async Task Save_MatchesExistingOrderByNumberBeforeId()
        {
            using var host = new TestHost();
            var service = host.Get<IOrderService>();
            var byNumber = await SaveOrder(host);
            var byId = await SaveOrder(host);

            var input = NewOrder("c1", "Changed");
            input.Id = byId.Id;
            // The input points at one order by id and at another by number.
            input.OrderNumber = byNumber.OrderNumber;
            var saved = await service.SaveAsync(App, input, host.User);

            // The order matched by number is updated. The one matched by id keeps its old name,
            // and no third order is created.
            Assert.Equal(byNumber.Id, saved.Id);
            Assert.Equal("Changed", (await service.FindAsync(App, byNumber.Id)).Name);
            Assert.Equal("Order", (await service.FindAsync(App, byId.Id)).Name);
            Assert.Equal(2, host.Get<OrderServiceDbContext>().BaseOrders.Count());
        }

        [Fact]
        public async Task SaveAllDetails_RemovesAbsentForms_AllAbsentAddresses_AndTheFormsOldLinesAndPayments()
        {
            using var host = new TestHost();
            var service = host.Get<IOrderService>();
            var first = await service.SaveAsync(App, NewOrder("c1", "Order", NewForm("Default", "SKU-1"), NewForm("Extra", "SKU-X")), true, host.User);
            var stored = await service.FindAsync(App, first.Id);
            Assert.Equal(2, stored.OrderForms.Count());

            // The second save sends only the Default form, with new contents.
            var again = NewOrder("c1", "Order", NewForm("Default", "SKU-2"));
            again.Id = first.Id;
            again.OrderNumber = stored.OrderNumber;
            // An empty address list clears the billing address on this full save.
            again.AddressEntities = new List<OrderAddress>();
            await service.SaveAsync(App, again, true, host.User);

            var order = await service.FindAsync(App, first.Id);
            var form = Assert.Single(order.OrderForms);
            Assert.Equal("Default", form.Type);
            Assert.Equal("SKU-2", Assert.Single(form.LineItems).ItemId);
            // The old line and payment of the Default form are replaced, not merged. The
            // transaction id shows the payment came from the second save.
            Assert.Equal("T-SKU-2", Assert.Single(form.Payments).TransactionId);
            Assert.Empty(order.Addresses);
        }

        [Fact]
        public async Task SaveOrderPayments_OnCart_TurnsItIntoOrderWithNumberAndName()
        {
            using var host = new TestHost();
            var service = host.Get<IOrderService>();
            // Adding an item creates a cart for the host user with one form.
            var cart = await host.Get<ICartService>().AddItemToCartAsync(App, new OrderLineItem { ItemId = "SKU-1", ItemName = "Hosting", PlacedPrice = 100 }, host.User);
            var formId = cart.OrderForms.Single().OrderFormId;

            // A payment sent without the replace argument is still enough to turn the cart into an
            // order.
            await service.SaveOrderPaymentsAsync(App, cart.Id, formId, new IPayment[] { new OrderPayment { Amount = 100, StatusEnumObj = PaymentStatusEnum.Approved, PaymentMethodName = "Momo" } }, host.User);

            var order = await service.FindAsync(App, cart.Id);
            Assert.Equal("Order", order.Type);
            Assert.Matches("^PO[0-9]+$", order.OrderNumber);
            // The new name is built from the user's full name and today's local date in
            // dd/MM/yyyy.
            Assert.Equal($"Đơn hàng của {host.User.FullName} ngày {DateTime.Now:dd/MM/yyyy}", order.Name);
            // The created channel is taken from the payment method's name.
            Assert.Equal("Momo", order.CreatedChannel);
            var form = order.OrderForms.Single();
            // The form takes the order's new number and name, and it keeps its line item.
            Assert.Equal((order.OrderNumber, order.Name), (form.OrderNumber, form.Name));
            Assert.Equal(100, Assert.Single(form.Payments).Amount);
            Assert.Single(form.LineItems);
        }

        [Theory]
        [InlineData("Patch")]
        [InlineData("PatchForms")]
        [InlineData("PatchLines")]
        [InlineData("PatchAddresses")]
        [InlineData("PatchPayments")]
        public async Task EveryPatch_ClearsTheCachedOrder(string write)
        {
            using var host = new TestHost();
            var service = host.Get<IOrderService>();
            var saved = await SaveOrder(host);
            var id = (OrderId)saved.Id;
            // The order is read once before the write. The read after the write must then show the
            // change, not this earlier copy.
            var cached = await service.FindAsync(App, id);
            var form = cached.OrderForms.Single();
            var user = host.User;

            // A switch expression runs only the arm that matches, so each row performs exactly one
            // write and gets its own check.
            Func<IOrderGroup, bool> seen = write switch
            {
                "Patch" => await Do(service.PatchUpdateAsync(App, new OrderPatchRequestModel { Id = id, Type = "Order", Name = "Changed" }, user), o => o.Name == "Changed"),
                "PatchForms" => await Do(service.PatchUpdateOrderFormAsync(App, id, new[] { new OrderFormPatchUpdateModel { OrderFormId = form.OrderFormId, Total = 999 } }, user), o => o.OrderForms.Single().Total == 999),
                "PatchLines" => await Do(service.PatchUpdateOrderLineItemAsync(App, id, new[] { new OrderLineItemPatchUpdateModel { LineItemId = form.LineItems.Single().LineItemId, Quantity = 7 } }, user), o => o.OrderForms.Single().LineItems.Single().Quantity == 7),
                "PatchAddresses" => await Do(service.PatchUpdateOrderAddressesByOrderAsync(App, id, new[] { new OrderAddressPatchUpdateModel { OrderAddressId = cached.Addresses.Single().OrderAddressId, Line1 = "Patched" } }, user), o => o.Addresses.Single().Line1 == "Patched"),
                _ => await Do(service.PatchUpdateOrderPaymentsByOrderAsync(App, id, new[] { new OrderPaymentPatchUpdateModel { PaymentId = form.Payments.Single().PaymentId, Description = "patched" } }, user), o => o.OrderForms.Single().Payments.Single().Description == "patched"),
            };

            // The order must be read again after the write so the check sees the change.
            Assert.True(seen(await service.FindAsync(App, id)));
        }

        /// <summary>
        /// Waits for the write to finish, then hands back the check to run on the order read
        /// afterwards.
        /// </summary>
        private static async Task<Func<IOrderGroup, bool>> Do(Task write, Func<IOrderGroup, bool> seen)
        {
            await write;
            return seen;
        }
    }
}
