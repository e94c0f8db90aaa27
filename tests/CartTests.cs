/*
 * Exercises ICartService through a TestHost: each test builds its own host, acts for host.User
 * under TestHost.ApplicationId, and reads the cart back from GetCart or from the cart a call
 * returns. The cases cover one cart per user and type, how added items merge, patching and
 * removing lines, saving and removing whole forms, customer and supplier addresses across scopes,
 * and converting the cart into numbered orders.
 */
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.Framework.Business;
using GALREVAN.OrderService.Business;
using GALREVAN.OrderService.Entities.Interfaces;
using Xunit;

namespace GALREVAN.OrderService.Tests
{
    public class CartTests
    {
        private static readonly Guid App = TestHost.ApplicationId;

        /// <summary>
        /// Every item costs 1000 and is named after its id, which lets the patch test see that an
        /// unpatched field survives; lineItemId stays Guid.Empty unless a test targets an existing
        /// line.
        /// </summary>
        private static OrderLineItem Item(string itemId, double quantity, Guid lineItemId = default) =>
            new() { ItemId = itemId, ItemName = itemId + " name", Quantity = quantity, PlacedPrice = 1000, LineItemId = lineItemId };

        /// <summary>
        /// Flattens the lines of every form of the cart, so the assertions don't depend on which
        /// form holds a line.
        /// </summary>
        private static IEnumerable<ILineItem> Lines(IOrderGroup cart) => cart.OrderForms.SelectMany(x => x.LineItems);

        [Fact]
        public async Task GetCartCreatesOneCartPerUserAndType()
        {
            using var host = new TestHost();
            var carts = host.Get<ICartService>();

            var cart = await carts.GetCart(App, host.User);
            var again = await carts.GetCart(App, host.User);
            var wishlist = await carts.GetCart(App, "Wishlist", host.User);

            // Two calls for the same user and the default type return the same cart, of type Cart
            // with a single Default form, while the Wishlist type gets a cart of its own.
            Assert.Equal(cart.Id, again.Id);
            Assert.Equal("Cart", again.Type);
            Assert.Equal("Default", Assert.Single(again.OrderForms).Type);
            Assert.NotEqual(cart.Id, wishlist.Id);
            Assert.Equal("Wishlist", wishlist.Type);
        }

        [Fact]
        public async Task AddItemsReplacesByLineItemIdAddsByItemIdElseAppends()
        {
            using var host = new TestHost();
            var carts = host.Get<ICartService>();
            var first = Lines(await carts.AddItemToCartAsync(App, Item("A", 1), host.User)).Single();

            // Adding A again with no LineItemId merges by ItemId, 1 + 2 = 3, while B has a new
            // ItemId and becomes a second line.
            await carts.AddItemToCartAsync(App, Item("A", 2), host.User);
            var cart = await carts.AddItemToCartAsync(App, Item("B", 5), host.User);
            Assert.Equal(3, Lines(cart).Single(x => x.ItemId == "A").Quantity);
            Assert.Equal(5, Lines(cart).Single(x => x.ItemId == "B").Quantity);

            // Passing the first line's LineItemId replaces its quantity with 7 instead of adding
            // to 3, keeps that id and adds no line.
            cart = await carts.AddItemToCartAsync(App, Item("A", 7, first.LineItemId), host.User);
            var line = Lines(cart).Single(x => x.ItemId == "A");
            Assert.Equal(first.LineItemId, line.LineItemId);
            Assert.Equal(7, line.Quantity);
            Assert.Equal(2, Lines(cart).Count());

            // A blank form type means the Default form, so the item merges there too.
            cart = await carts.AddItemToCartAsync(App, "Cart", "", new[] { Item("A", 1) }, host.User);
            // 7 from the replaced line plus the 1 just added.
            Assert.Equal(8, Lines(cart).Single(x => x.ItemId == "A").Quantity);
        }

        [Fact]
        public async Task PatchLineItemChangesOnlyGivenFields()
        {
            using var host = new TestHost();
            var carts = host.Get<ICartService>();
            var line = Lines(await carts.AddItemToCartAsync(App, Item("A", 1), host.User)).Single();

            // Only LineItemId and Quantity are set in the request; the name that the add gave the
            // line must survive.
            var cart = await carts.PatchLineItemCartAsync(App, new LineItemCartPatchRequestModel { LineItemId = line.LineItemId, Quantity = 4 }, host.User);

            var patched = Lines(cart).Single();
            Assert.Equal(4, patched.Quantity);
            Assert.Equal("A name", patched.ItemName);
        }

        [Fact]
        public async Task RemoveItemsLeavesTheOthers()
        {
            using var host = new TestHost();
            var carts = host.Get<ICartService>();
            await carts.AddItemToCartAsync(App, new[] { Item("A", 1), Item("B", 1) }, host.User);
            var a = Lines(await carts.GetCart(App, host.User)).Single(x => x.ItemId == "A");

            var cart = await carts.RemoveItemFromCartAsync(App, a.LineItemId, host.User);

            Assert.Equal("B", Lines(cart).Single().ItemId);
        }

        [Fact]
        public async Task SaveAndRemoveAFormOfTheCart()
        {
            using var host = new TestHost();
            var carts = host.Get<ICartService>();
            var other = new RequestUser { UserId = Guid.NewGuid(), UserName = "binh", FullName = "Tran Thi Binh" };
            // A local function, so each save gets a new form object rather than one shared between
            // the two users.
            OrderForm NewForm() => new() { Name = "Returns", Type = "Returns", LineItemEntities = new List<OrderLineItem> { Item("R", 1) } };

            await carts.SaveFormToCartAsync(App, "Cart", NewForm(), host.User);
            var otherCart = await carts.SaveFormToCartAsync(App, "Cart", NewForm(), other);
            var cart = await carts.GetCart(App, host.User);
            var saved = cart.OrderForms.Single(x => x.Type == "Returns");
            Assert.Equal("R", Assert.Single(saved.LineItems).ItemId);
            // The same form saved for two users lands in two carts with different OrderFormIds.
            Assert.NotEqual(saved.OrderFormId, otherCart.OrderForms.Single(x => x.Type == "Returns").OrderFormId);

            cart = await carts.RemoveFormFromCartAsync(App, "Cart", "Returns", host.User);
            Assert.DoesNotContain(cart.OrderForms, x => x.Type == "Returns");
        }

        [Fact]
        public async Task CustomerAndSupplierAddressesKeepTheirIdsAndTheCartPointsAtThem()
        {
            using var host = new TestHost();
            var carts = host.Get<ICartService>();

            var first = await carts.UpdateCustomerAddressCartAsync(App, new OrderAddress { Name = "Home", Line1 = "1 Le Loi" }, host.User);
            // A second request, as a host runs each in its own scope.
            using var request = host.Provider.CreateScope();
            var second = await request.ServiceProvider.GetRequiredService<ICartService>()
                .UpdateCustomerAddressCartAsync(App, new OrderAddress { Name = "Home", Line1 = "2 Le Loi" }, host.User);
            var cart = await carts.GetCart(App, host.User);

            // Both customer updates use the name Home; the second, from another scope, must reuse
            // the first's OrderAddressId and overwrite its Line1, leaving one address whose id the
            // cart keeps as a string in CustomerAddressId.
            Assert.Equal(first.OrderAddressId, second.OrderAddressId);
            Assert.Equal(second.OrderAddressId.ToString(), cart.CustomerAddressId);
            Assert.Equal("2 Le Loi", Assert.Single(cart.Addresses).Line1);

            var supplier = await carts.UpdateSupplierAddressCartAsync(App, new OrderAddress { Name = "Shop", Line1 = "9 Hai Ba Trung" }, host.User);
            cart = await carts.GetCart(App, host.User);
            Assert.NotEqual(second.OrderAddressId, supplier.OrderAddressId);
            // The supplier address gets a new id and its own pointer, and the customer pointer
            // stays as it was, so the cart holds both addresses.
            Assert.Equal((supplier.OrderAddressId.ToString(), second.OrderAddressId.ToString()), (cart.SupplierAddressId, cart.CustomerAddressId));
            // OrderBy makes the check independent of the order in which the cart lists its
            // addresses.
            Assert.Equal(new[] { "2 Le Loi", "9 Hai Ba Trung" }, cart.Addresses.Select(x => x.Line1).OrderBy(x => x));
        }

        [Fact]
        public async Task ConvertCartToOrderGivesEachOrderItsOwnNumber()
        {
            using var host = new TestHost();
            var carts = host.Get<ICartService>();
            await carts.AddItemToCartAsync(App, Item("A", 1), host.User);

            // Converting twice, with an item added in between, must give two orders with different
            // Ids and different order numbers.
            var first = await carts.ConvertCartToOrder(App, host.User);
            await carts.AddItemToCartAsync(App, Item("B", 1), host.User);
            var second = await carts.ConvertCartToOrder(App, host.User);

            Assert.Equal("Order", first.Type);
            Assert.NotNull(first.OrderDate);
            Assert.StartsWith("PO", first.OrderNumber);
            Assert.NotEqual(first.Id, second.Id);
            Assert.NotEqual(first.OrderNumber, second.OrderNumber);
            // The converted order can be read back through IOrderService by its number.
            var stored = await host.Get<IOrderService>().FindAsync(App, first.OrderNumber);
            Assert.Equal("Order", stored.Type);
        }
    }
}
