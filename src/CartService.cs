/*
 * Keeps one shopping cart per user, application and cart type, stored as an order group, and hands
 * all saving to the order service and the line item repository. Every public operation first
 * resolves the caller's cart through GetOrCreateCart. That method looks up the cart id by
 * application, cart type and user id, and builds and saves a new OrderGroup with a single form
 * when none is found. Operations that change the cart call the order service for forms, line
 * items, addresses or patches, then load the cart again and map it to a CartModel through the
 * order group factory, so the result reflects what was saved. Overloads fill in "Cart" as the cart
 * type and "Default" as the form type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.BaseService.Business;
using GALREVAN.BaseService.Business.Sequence;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.OrderService.Entities.Interfaces;

namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Public and protected methods are virtual and the injected services are protected, so a
    /// derived class can replace a single step and keep the rest; the form repository field is
    /// private.
    /// </summary>
    public class CartService : ICartService
    {
        protected readonly IOrderGroupFactory _orderGroupFactory;
        protected readonly IOrderGroupRepository _orderRepository;
        protected readonly IOrderService _orderService;
        protected readonly IOrderLineItemRepository _orderLineItemRepository;
        protected readonly ISequenceService _sequenceService;
        private readonly IOrderFormRepository _orderFormRepository;

        public CartService(IOrderGroupFactory orderGroupFactory,
            IOrderGroupRepository orderRepository,
            IOrderLineItemRepository orderLineItemRepository,
            IOrderService orderService,
            ISequenceService sequenceService,
            IOrderFormRepository orderFormRepository)
        {
            _orderGroupFactory = orderGroupFactory;
            _orderRepository = orderRepository;
            _orderLineItemRepository = orderLineItemRepository;
            _orderService = orderService;
            _sequenceService = sequenceService;
            _orderFormRepository = orderFormRepository;
        }

        /// <summary>
        /// Passes an empty form type, which GetOrCreateCart turns into "Default" only when it has
        /// to create a new cart.
        /// </summary>
        public virtual Task<CartModel> GetCart(Guid applicationId, RequestUser actor)
        {
            return GetCart(applicationId, "Cart", actor);
        }

        public virtual async Task<CartModel> GetCart(Guid applicationId, string cartType, RequestUser actor)
        {
            return await GetCart(applicationId, cartType, string.Empty, actor);
        }

        /// <summary>
        /// orderFormType matters only when a cart is created; an existing cart is returned with
        /// whatever forms it already has.
        /// </summary>
        public virtual async Task<CartModel> GetCart(Guid applicationId, string cartType, string orderFormType, RequestUser actor)
        {
            var cart = await GetOrCreateCart(applicationId, cartType, orderFormType, actor);
            return await _orderGroupFactory.MapperOrderToCartModel(cart as OrderGroup);
        }

        /// <summary>
        /// Always works on the "Cart" type; switching Type to "Order" means the group is no longer
        /// stored as a cart of that type once saved.
        /// </summary>
        public virtual async Task<IOrderGroup> ConvertCartToOrder(Guid applicationId, RequestUser actor)
        {
            // When the user has no cart yet, GetOrCreateCart first creates and saves an empty one,
            // and that new cart is what gets converted.
            var cart = await GetOrCreateCart(applicationId, "Cart", actor);
            cart.Type = "Order";
            cart.OrderDate = DateTime.UtcNow;

            // An order number already on the cart is kept; one is requested only when it is blank,
            // which is the case for every cart created by GetOrCreateCart since it sets
            // OrderNumber to an empty string.
            if(string.IsNullOrWhiteSpace(cart.OrderNumber))
            {
                cart.OrderNumber = await _orderService.GetOrCreateOrderNumber(applicationId, cart);
            }

            return await _orderService.SaveAsync(applicationId, cart, actor);
        }

        public virtual async Task<CartModel> SaveFormToCartAsync(Guid applicationId, string cartType, IOrderForm newOrderForm, RequestUser actor)
        {
            var cart = await GetOrCreateCart(applicationId, cartType, actor);
            await _orderService.SaveOrderFormsAsync(applicationId, new OrderId(cart.Id), new[] { newOrderForm }, actor);
            // The cart is loaded again so the mapped model includes the form just saved instead of
            // the instance read before the save.
            var updatedCart = await GetOrCreateCart(applicationId, cartType, actor);
            return await _orderGroupFactory.MapperOrderToCartModel(updatedCart as OrderGroup);
        }

        public virtual async Task<CartModel> RemoveFormFromCartAsync(Guid applicationId, string cartType, string orderFormType, RequestUser actor)
        {
            var cart = await GetOrCreateCart(applicationId, cartType, actor);
            var form = cart.GetFirstForm(orderFormType);
            await _orderService.RemoveOrderFormAsync(applicationId, new OrderId(cart.Id), new OrderFormId(form.OrderFormId), actor);
            var updatedCart = await GetOrCreateCart(applicationId, cartType, actor);
            return await _orderGroupFactory.MapperOrderToCartModel(updatedCart as OrderGroup);
        }

        /// <summary>
        /// These overloads wrap a single item in an array and default the cart type to "Cart" and
        /// the form type to "Default" before calling the five-argument version.
        /// </summary>
        public virtual Task<CartModel> AddItemToCartAsync(Guid applicationId, OrderLineItem newLineItem, RequestUser actor)
        {
            return AddItemToCartAsync(applicationId, "Cart", "Default", new[] { newLineItem }, actor);
        }

        public virtual Task<CartModel> AddItemToCartAsync(Guid applicationId, string cartType, OrderLineItem newLineItem, RequestUser actor)
        {
            return AddItemToCartAsync(applicationId, cartType, "Default", new[] { newLineItem }, actor);
        }

        public virtual Task<CartModel> AddItemToCartAsync(Guid applicationId, IEnumerable<OrderLineItem> newLineItems, RequestUser actor)
        {
            return AddItemToCartAsync(applicationId, "Cart", "Default", newLineItems, actor);
        }

        public virtual Task<CartModel> AddItemToCartAsync(Guid applicationId, string cartType, IEnumerable<OrderLineItem> newLineItems, RequestUser actor)
        {
            return AddItemToCartAsync(applicationId, cartType, "Default", newLineItems, actor);
        }

        /// <summary>
        /// Stamps each incoming item with the caller, cart and form, merges the items into the
        /// form's current line items with HandleModifyLineItem, and saves the whole merged list
        /// rather than only the new items.
        /// </summary>
        public virtual async Task<CartModel> AddItemToCartAsync(Guid applicationId, string cartType, string orderFormType, IEnumerable<OrderLineItem> newLineItems, RequestUser actor)
        {
            var cart = await GetOrCreateCart(applicationId, cartType, actor);
            var cartId = cart.Id;
            var form = cart.GetOrCreateFirstForm(orderFormType) as OrderForm;
            //we need to make sure the line items will have the same customer id as the cart.
            foreach (var lineitem in newLineItems)
            {
                // Items without an id get a random one, so HandleModifyLineItem can match by
                // LineItemId only when the caller supplied an existing id; otherwise it falls back
                // to matching by ItemId.
                if (lineitem.LineItemId == Guid.Empty)
                {
                    lineitem.LineItemId = Guid.NewGuid();
                }
                // CustomerId uses the same UserId string that GetOrCreateCart stores on the cart
                // and that FindCartByUser searches by.
                lineitem.CustomerId = actor.UserId.ToString();
                lineitem.CustomerName = actor.UserName;
                lineitem.OrderId = cart.Id;
                lineitem.OrderFormId = form.OrderFormId;
            }

            // The merge can change existing line item objects in place, such as adding to their
            // quantity, as well as adding new ones.
            IEnumerable<ILineItem> currentLineItems = form.LineItems;
            currentLineItems = HandleModifyLineItem(currentLineItems, newLineItems);

            await _orderService.SaveOrderLineItemAsync(
                applicationId,
                new OrderId(cartId),
                new OrderFormId(form.OrderFormId),
                currentLineItems,
                false,
                actor);

            // Reloaded after saving so the returned model shows the merged and stored line items.
            var updatedCart = await GetOrCreateCart(applicationId, cartType, actor);
            return await _orderGroupFactory.MapperOrderToCartModel(updatedCart as OrderGroup);
        }

        public virtual Task<CartModel> PatchLineItemCartAsync(Guid applicationId,
            LineItemCartPatchRequestModel model,
            RequestUser actor)
        {
            return PatchLineItemCartAsync(applicationId, "Cart", model, actor);
        }

        /// <summary>
        /// Wraps the single patch model in an array for the order service, then reloads the cart so
        /// the result shows the patched line item.
        /// </summary>
        public virtual async Task<CartModel> PatchLineItemCartAsync(Guid applicationId,
            string cartType,
            LineItemCartPatchRequestModel model,
            RequestUser actor)
        {
            var cart = await GetOrCreateCart(applicationId, cartType, actor);
            await _orderService.PatchUpdateOrderLineItemAsync(applicationId, new OrderId(cart.Id), new[] { model }, actor);
            var updatedCart = await GetOrCreateCart(applicationId, cartType, actor);
            return await _orderGroupFactory.MapperOrderToCartModel(updatedCart as OrderGroup);
        }

        /// <summary>
        /// The address type strings passed by these two methods are the only values the switch in
        /// UpdateAddressCartAsync accepts.
        /// </summary>
        public virtual Task<IOrderAddress> UpdateSupplierAddressCartAsync(Guid applicationId, IOrderAddress address, RequestUser actor)
        {
            return UpdateAddressCartAsync(applicationId, address, "supplierAddress", actor);
        }

        public virtual Task<IOrderAddress> UpdateCustomerAddressCartAsync(Guid applicationId, IOrderAddress address, RequestUser actor)
        {
            return UpdateAddressCartAsync(applicationId, address, "customerAddress", actor);
        }

        /// <summary>
        /// Builds the address id from the text "{cartId}-{addressType}Id", so every call for the
        /// same cart and type gives GenerateGuidFromString the same input. HandleModifyAddressAsync
        /// uses that id to replace the earlier address rather than add another, and the cart patch
        /// then points the customer or supplier address id at it.
        /// </summary>
        private async Task<IOrderAddress> UpdateAddressCartAsync(Guid applicationId, IOrderAddress address, string addressType, RequestUser actor)
        {
            // Always targets the "Cart" type, and the cast to OrderGroup is what gives access to
            // AddressEntities.
            var cart = await GetOrCreateCart(applicationId, "Cart", actor) as OrderGroup;
            var cartId = cart.Id;
            var addressId = GuidUtils.GenerateGuidFromString($"{cartId}-{addressType}Id");
            // The caller's address object is changed here: its id and order id are overwritten
            // before saving.
            address.OrderAddressId = addressId;
            address.OrderId = cartId;

            var addresses = await HandleModifyAddressAsync(cartId, cart.AddressEntities, address, addressType);
            var updatedAddresses = await _orderService.SaveOrderAddressesAsync(applicationId, new OrderId(cartId), addresses, actor);
            // The saved address is picked out by the fixed id; FirstOrDefault gives null when the
            // saved list does not contain it.
            var updatedCartAddress = updatedAddresses.FirstOrDefault(x => x.OrderAddressId == address.OrderAddressId);
            var orderPatchModel = new OrderPatchRequestModel() { Id = cartId };
            // Links the saved address to the cart by setting only the matching id on the patch
            // model, so the other address reference is left alone.
            switch (addressType)
            {
                case "customerAddress":
                    orderPatchModel.CustomerAddressId = addressId.ToString();
                    break;
                case "supplierAddress":
                    orderPatchModel.SupplierAddressId = addressId.ToString();
                    break;
                
                default:
                    throw new ArgumentException($"The address type {addressType} is not supported.");
            }

            await _orderService.PatchUpdateAsync(applicationId, orderPatchModel, actor);
            return updatedCartAddress;
        }

        /// <summary>
        /// Removes any cart address with the same id and appends the new one at the end, so the
        /// returned list holds exactly one entry with that id; the Where is lazy and runs when the
        /// result is enumerated.
        /// </summary>
        private async Task<IEnumerable<IOrderAddress>> HandleModifyAddressAsync(Guid cartId, IEnumerable<IOrderAddress> cartAddresses, IOrderAddress address, string addressType)
        {
            if (address.OrderAddressId == Guid.Empty)
            {
                address.OrderAddressId = GuidUtils.GenerateGuidFromString($"{cartId}-{addressType}Id");
            }
            cartAddresses = cartAddresses.Where(x => x.OrderAddressId != address.OrderAddressId);
            return cartAddresses.Append(address);
        }

        /// <summary>
        /// Merge rules for each new item: an item with the same LineItemId replaces the old one
        /// completely; otherwise an item with the same ItemId has its quantity increased and its
        /// name, description and metadata overwritten; otherwise the new item is appended. For
        /// example, an existing item with ItemId "P1" and quantity 2, plus a new item with a fresh
        /// id, ItemId "P1" and quantity 3, becomes one item with quantity 5 and status New.
        /// </summary>
        private IEnumerable<ILineItem> HandleModifyLineItem(IEnumerable<ILineItem> current, IEnumerable<ILineItem> newLineItems)
        {
            foreach (var newLineItem in newLineItems)
            {
                // A null list is treated as empty, so the first new item starts the list.
                if (current == null || !current.Any())
                {
                    current = (current ?? Enumerable.Empty<ILineItem>()).Append(newLineItem);
                }
                else
                {
                    var lineItem = current.FirstOrDefault(x => x.LineItemId == newLineItem.LineItemId);
                    if (lineItem != null)
                    {
                        // ToList materializes the replacement so later iterations work on a
                        // concrete list and do not build up deferred Select chains.
                        current = current.Select(x => x.LineItemId == newLineItem.LineItemId ? newLineItem : x).ToList();
                    }
                    else
                    {
                        // Matching by ItemId also applies between new items: two new items with
                        // the same ItemId and fresh ids are folded into one, with the second
                        // quantity added to the first.
                        lineItem = current.FirstOrDefault(x => x.ItemId == newLineItem.ItemId);
                        if (lineItem is null)
                        {
                            current = current.Append(newLineItem);
                        }
                        else
                        {
                            lineItem.ItemName = newLineItem.ItemName;
                            lineItem.ItemDescription = newLineItem.ItemDescription;
                            // The matched item is updated in place and the incoming item is
                            // dropped, so its id is never saved.
                            lineItem.Quantity += newLineItem.Quantity;
                            lineItem.OrderStatusObj = OrderStatusEnum.New;
                            lineItem.MetadataContentObjs = newLineItem.MetadataContentObjs;
                        }

                    }
                }
            }
            return current;
        }

        public virtual Task<CartModel> RemoveItemFromCartAsync(Guid applicationId, Guid lineItemId, RequestUser actor)
        {
            return RemoveItemFromCartAsync(applicationId, new[] { lineItemId }, actor);
        }

        public virtual Task<CartModel> RemoveItemFromCartAsync(Guid applicationId, string cartType, Guid lineItemId, RequestUser actor)
        {
            return RemoveItemFromCartAsync(applicationId, cartType, new[] { lineItemId }, actor);
        }

        public virtual Task<CartModel> RemoveItemFromCartAsync(Guid applicationId, IEnumerable<Guid> lineItemIds, RequestUser actor)
        {
            return RemoveItemFromCartAsync(applicationId, "Cart", lineItemIds, actor);
        }

        /// <summary>
        /// Deletes the items directly through the repository, scoped by line item ids and the
        /// caller's user id; the cart type is used only to reload the cart afterwards.
        /// </summary>
        public virtual async Task<CartModel> RemoveItemFromCartAsync(Guid applicationId, string cartType, IEnumerable<Guid> lineItemIds, RequestUser actor)
        {
            var deletedLineItems = await _orderLineItemRepository.DeleteAsync(applicationId, lineItemIds, actor.UserId);
            // Only the order of the first deleted item has its cache invalidated, so the FindAsync
            // reload that follows does not return the items that were just removed; no
            // invalidation happens when DeleteAsync returns null.
            var orderId = deletedLineItems?.Select(x => x.OrderId).FirstOrDefault();
            if (orderId.HasValue)
            {
                _orderService.InvalidCache(applicationId, new OrderId(orderId.Value));
            }
            var cart = await GetOrCreateCart(applicationId, cartType, actor);
            return await _orderGroupFactory.MapperOrderToCartModel(cart as OrderGroup);
        }

        /// <summary>
        /// Deletes, invalidates the cache and reloads exactly as the overload without a form type.
        /// </summary>
        public virtual async Task<CartModel> RemoveItemFromCartAsync(Guid applicationId, string cartType, string formType, IEnumerable<Guid> lineItemIds, RequestUser actor)
        {
            var deletedLineItems = await _orderLineItemRepository.DeleteAsync(applicationId, lineItemIds, actor.UserId);
            var orderId = deletedLineItems?.Select(x => x.OrderId).FirstOrDefault();
            if (orderId.HasValue)
            {
                _orderService.InvalidCache(applicationId, new OrderId(orderId.Value));
            }
            var cart = await GetOrCreateCart(applicationId, cartType, actor);
            return await _orderGroupFactory.MapperOrderToCartModel(cart as OrderGroup);
        }

        /// <summary>
        /// Returns null when the repository finds no id or an empty Guid; otherwise loads the full
        /// group through the order service.
        /// </summary>
        protected virtual async Task<IOrderGroup> FindCartByUser(Guid applicationId, string cartType, string customerId)
        {
            var cartId = await _orderRepository.FindCartIdByUserAsync(applicationId, cartType, customerId);
            if (cartId == null || cartId == Guid.Empty)
            {
                return null;
            }
            return await _orderService.FindAsync(applicationId,
                new OrderId(cartId.Value));
        }

        protected virtual async Task<IOrderGroup> GetOrCreateCart(Guid applicationId, string cartType, RequestUser actor)
        {
            return await GetOrCreateCart(applicationId, cartType, string.Empty, actor);
        }

        /// <summary>
        /// A new cart gets its own id as its Name, the user id as its CustomerId, the actor's full
        /// name as its customer and display names, status New and an empty order number. It is
        /// saved at once, so the next lookup by the same user and type finds it.
        /// </summary>
        protected virtual async Task<IOrderGroup> GetOrCreateCart(Guid applicationId, string cartType, string orderFormType, RequestUser actor)
        {
            var cart = await FindCartByUser(applicationId, cartType, actor.UserId.ToString());
            if (cart != null)
            {
                return cart;
            }

            var cartId = Guid.NewGuid();
            var group = new OrderGroup
            {
                ApplicationId = applicationId,
                Type = string.IsNullOrEmpty(cartType) ? "Cart" : cartType,
                Id = cartId,
                Name = cartId.ToString(),
                CustomerId = actor.UserId.ToString(),
                CustomerName = actor.FullName,
                StatusEnumObj = OrderStatusEnum.New,
                OrderNumber = string.Empty,
                DisplayName = actor.FullName,
                Description = actor.FullName
            };

            // The form is created on the group and then set as its only form, so a new cart always
            // starts with exactly one form of the given type, or "Default" when the type is empty.
            group.OrderFormEntities = new List<OrderForm>()
            {
                group.GetOrCreateFirstForm(string.IsNullOrEmpty(orderFormType) ? "Default" : orderFormType) as OrderForm
            };

            OrderGroupHelper.FillMissingEntityInfo(applicationId, group);
            return await _orderService.SaveAsync(applicationId, group, true, actor);
        }
    }
}
