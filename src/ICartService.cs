/*
 * Cart operations of the order service: reading a cart, adding, patching and removing line items,
 * saving or removing a whole order form, setting supplier and customer addresses, and turning the
 * cart into an order. Every method is asynchronous and takes an application id and a RequestUser
 * actor. Most return the resulting CartModel, but the address setters return the address and the
 * conversion returns an IOrderGroup. Many operations are overload families that add a cart type,
 * an order form type, or a list in place of a single value.
 */
using GALREVAN.Framework.Business;
using GALREVAN.OrderService.Entities.Interfaces;

namespace GALREVAN.OrderService.Business
{
    public interface ICartService
    {
        /// <summary>
        /// Message key string, not a type or exception.
        /// </summary>
        public const string Message_CartNotFound = "CartNotFound";

        Task<CartModel> GetCart(Guid applicationId, RequestUser actor);

        /// <summary>
        /// The GetCart overloads differ only in whether a cart type and an order form type are
        /// passed; no default for the shorter forms is fixed here.
        /// </summary>
        Task<CartModel> GetCart(Guid applicationId, string cartType, RequestUser actor);

        Task<CartModel> GetCart(Guid applicationId, string cartType, string orderFormType, RequestUser actor);

        /// <summary>
        /// Takes no cart type and returns an IOrderGroup rather than a CartModel.
        /// </summary>
        Task<IOrderGroup> ConvertCartToOrder(Guid applicationId, RequestUser actor);

        Task<CartModel> SaveFormToCartAsync(Guid applicationId, string cartType, IOrderForm orderForm, RequestUser actor);

        Task<CartModel> RemoveFormFromCartAsync(Guid applicationId, string cartType, string orderFormType, RequestUser actor);

        /// <summary>
        /// The five AddItemToCartAsync overloads vary by single item or list and by optional cart
        /// type and form type; only the last names an order form type.
        /// </summary>
        Task<CartModel> AddItemToCartAsync(Guid applicationId, OrderLineItem newLineItem, RequestUser actor);

        Task<CartModel> AddItemToCartAsync(Guid applicationId, string cartType, OrderLineItem newLineItem, RequestUser actor);

        Task<CartModel> AddItemToCartAsync(Guid applicationId, IEnumerable<OrderLineItem> newLineItems, RequestUser actor);

        Task<CartModel> AddItemToCartAsync(Guid applicationId, string cartType, IEnumerable<OrderLineItem> newLineItems, RequestUser actor);

        Task<CartModel> AddItemToCartAsync(Guid applicationId, string cartType, string orderFormType, IEnumerable<OrderLineItem> newLineItems, RequestUser actor);

        /// <summary>
        /// The two address setters return the IOrderAddress, not the updated cart.
        /// </summary>
        Task<IOrderAddress> UpdateSupplierAddressCartAsync(Guid applicationId, IOrderAddress address, RequestUser actor);

        Task<IOrderAddress> UpdateCustomerAddressCartAsync(Guid applicationId, IOrderAddress address, RequestUser actor);

        Task<CartModel> PatchLineItemCartAsync(Guid applicationId, LineItemCartPatchRequestModel model, RequestUser actor);

        Task<CartModel> PatchLineItemCartAsync(Guid applicationId, string cartType, LineItemCartPatchRequestModel model, RequestUser actor);

        /// <summary>
        /// Removal is keyed by line item id, singly or as a list; only the final overload names a
        /// form type.
        /// </summary>
        Task<CartModel> RemoveItemFromCartAsync(Guid applicationId, Guid lineItemId, RequestUser actor);

        Task<CartModel> RemoveItemFromCartAsync(Guid applicationId, string cartType, Guid lineItemId, RequestUser actor);

        Task<CartModel> RemoveItemFromCartAsync(Guid applicationId, IEnumerable<Guid> lineItemIds, RequestUser actor);

        Task<CartModel> RemoveItemFromCartAsync(Guid applicationId, string cartType, IEnumerable<Guid> lineItemIds, RequestUser actor);

        Task<CartModel> RemoveItemFromCartAsync(Guid applicationId, string cartType, string formType, IEnumerable<Guid> lineItemIds, RequestUser actor);

    }
}
