/*
 * Reads and writes order groups with their forms, addresses, line items and payments. It combines
 * per-part repositories, factories that map between entities and models, a cache and a sequence
 * service. Reads of a whole order go through FindAsync, which keys the cache by application and
 * order id; on a miss it loads the group detail in one repository call and attaches line items and
 * payments to their forms. Most writes follow one order: load the stored order, run before-save
 * interceptors sorted by Order, persist the part, remove the cached order, then run after-saved
 * interceptors. A full save goes from SaveOrderAsync to SaveOrderForms and SaveOrderAddresses, and
 * from each form to SaveOrderLineItems and SaveOrderPayments, where a delete flag prunes stored
 * rows that are absent from the input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using LinqKit;
using Microsoft.Extensions.Logging;
using GALREVAN.BaseService.Business.Sequence;
using GALREVAN.BaseService.Business.Sequence.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Business.Models;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.OrderService.Entities.Interfaces;

namespace GALREVAN.OrderService.Business
{
	/// <summary>
	/// All members are virtual and the collaborators are protected fields, so a subclass can
	/// replace one step, such as FindAsyncWithoutCache or SaveOrderPayments, and keep the rest of
	/// the flow.
	/// </summary>
	public class OrderService : IOrderService
	{
		protected readonly IOrderGroupFactory _orderGroupFactory;
		protected readonly IOrderFormFactory _orderFormFactory;
		protected readonly IOrderAddressFactory _orderAddressFactory;
		protected readonly IOrderLineItemFactory _orderLineItemFactory;
		protected readonly IOrderPaymentFactory _orderPaymentFactory;
		protected readonly IOrderGroupRepository _orderRepository;
		protected readonly IOrderFormRepository _orderFormRepository;
		protected readonly IOrderAddressRepository _orderAddressRepository;
		protected readonly IOrderLineItemRepository _orderLineItemRepository;
		protected readonly IOrderPaymentRepository _orderPaymentRepository;
		protected readonly ISequenceService _sequenceService;
		/// <summary>
		/// Each interceptor set is sorted by its Order value at every use, so lower Order values
		/// run first; the injected sets themselves are never reordered.
		/// </summary>
		protected readonly IEnumerable<IOrderGroupBeforeSaveInterceptor> _baseOrderBeforeSaveInterceptors;
		protected readonly IEnumerable<IOrderGroupAfterSavedInterceptor> _baseOrderAfterSavedInterceptors;
		protected readonly IEnumerable<IOrderGroupAfterDeletedInterceptor> _baseOrderAfterDeletedInterceptors;
		/// <summary>
		/// The cache holds whole order groups under the key from OrderCacheHelper.BuildCacheKey;
		/// the write methods remove that key after persisting, so the next FindAsync reloads from
		/// storage.
		/// </summary>
		protected readonly ICacheService _cacheService;
		private readonly ILogger<OrderService> _logger;

		private const string BillingCurrencyMetadataFieldName = "BillingCurrency";


		public OrderService(IOrderGroupFactory orderGroupFactory, IOrderFormFactory orderFormFactory,
			IOrderAddressFactory orderAddressFactory, IOrderLineItemFactory orderLineItemFactory,
			IOrderPaymentFactory orderPaymentFactory,
			IOrderGroupRepository orderRepository, IOrderFormRepository orderFormRepository,
			IOrderAddressRepository orderAddressRepository,
			IOrderLineItemRepository orderLineItemRepository,
			IEnumerable<IOrderGroupBeforeSaveInterceptor> baseOrderBeforeSaveInterceptors,
			IEnumerable<IOrderGroupAfterSavedInterceptor> baseOrderAfterSavedInterceptors,
			IEnumerable<IOrderGroupAfterDeletedInterceptor> baseOrderAfterDeletedInterceptors,
			IOrderPaymentRepository orderPaymentRepository,
			ICacheService cacheService,
			ISequenceService sequenceService,
			ILogger<OrderService> logger)
		{
			this._orderGroupFactory = orderGroupFactory;
			this._orderFormFactory = orderFormFactory;
			this._orderAddressFactory = orderAddressFactory;
			this._orderLineItemFactory = orderLineItemFactory;
			this._orderPaymentFactory = orderPaymentFactory;
			this._orderRepository = orderRepository;
			this._orderFormRepository = orderFormRepository;
			this._orderAddressRepository = orderAddressRepository;
			this._orderLineItemRepository = orderLineItemRepository;
			this._baseOrderBeforeSaveInterceptors = baseOrderBeforeSaveInterceptors;
			this._baseOrderAfterSavedInterceptors = baseOrderAfterSavedInterceptors;
			this._baseOrderAfterDeletedInterceptors = baseOrderAfterDeletedInterceptors;
			this._orderPaymentRepository = orderPaymentRepository;
			this._cacheService = cacheService;
			this._sequenceService = sequenceService;
			this._logger = logger;
		}

		#region GetList
		/// <summary>
		/// Loads one page of ids from the repository, then loads each order through FindAsync in
		/// turn. Cached orders come from the cache and the page keeps the repository's order.
		/// Paging totals come from the id page, not from the number of orders loaded.
		/// </summary>
		public virtual async Task<Framework.Common.Pagination<IOrderGroup>> GetAllAsync(Guid applicationId,
			BaseOrderQueryModel queryModel)
		{
			var idsPage = await this._orderRepository.GetAllOrderIdsAsync(applicationId, queryModel);
			var orders = new List<IOrderGroup>();
			foreach (var id in idsPage.Content)
			{
				var order = await FindAsync(applicationId, id);
				orders.Add(order);
			}

			return new Framework.Common.Pagination<IOrderGroup>(orders, idsPage.TotalRecords, idsPage.CurrentPage, idsPage.PageSize);
		}

		/// <summary>
		/// Sets CustomerId on the caller's query model to the actor's user id, replacing any value
		/// the caller set; the passed model stays changed after the call.
		/// </summary>
		public virtual async Task<Framework.Common.Pagination<IOrderGroup>> GetAllByUser(Guid applicationId, BaseOrderQueryModel queryModel, RequestUser actor)
		{
			queryModel.CustomerId = actor.UserId.ToString();
			return await GetAllAsync(applicationId, queryModel);
		}
		/// <summary>
		/// Builds a fresh query model holding only the customer filter, so every other query
		/// setting takes the model's defaults.
		/// </summary>
		public virtual Task<Pagination<IOrderGroup>> GetAllByCustomerIdAsync(Guid applicationId, string customerId)
		{
			var queryModel = new BaseOrderQueryModel
			{
				CustomerId = customerId
			};

			return GetAllAsync(applicationId, queryModel);
		}


		/// <summary>
		/// Writes the customer id into the caller's model, replacing any CustomerId already set
		/// there.
		/// </summary>
		public virtual Task<Pagination<IOrderGroup>> GetAllByCustomerIdAsync(Guid applicationId, string customerId, BaseOrderQueryModel queryModel)
		{
			queryModel.CustomerId = customerId;
			return GetAllAsync(applicationId, queryModel);
		}

		/// <summary>
		/// Payments are read straight from the payment repository and never through the cached
		/// order.
		/// </summary>
		public virtual async Task<Pagination<OrderPayment>> GetAllPaymentsAsync(Guid applicationId, OrderPaymentQueryModel queryModel)
		{
			var entityPage = await this._orderPaymentRepository.GetAllAsync(applicationId, queryModel);
			return await _orderPaymentFactory.ConvertEntityToOrderPayment(entityPage);
		}

		/// <summary>
		/// Replaces the query's CustomerId with the actor's id before the shared payment query
		/// runs.
		/// </summary>
		public virtual async Task<Pagination<OrderPayment>> GetAllUserPaymentsAsync(Guid applicationId, OrderPaymentQueryModel queryModel, RequestUser actor)
		{
			queryModel.CustomerId = actor.UserId.ToString();
			return await GetAllPaymentsAsync(applicationId, queryModel);
		}
		#endregion



		#region Get
		public virtual async Task<IEnumerable<IOrderForm>> GetOrderFormsAsync(Guid applicationId, OrderId orderId)
		{
			var order = await FindAsync(applicationId, orderId);
			return order.OrderForms;
		}

		public virtual async Task<IEnumerable<ILineItem>> GetOrderLineItemsAsync(Guid applicationId, OrderId orderId, OrderFormId orderFormId)
		{
			var order = await FindAsync(applicationId, orderId);
			// A form id that is not on the order yields null rather than an empty sequence.
			var form = order.OrderForms.FirstOrDefault(x => x.OrderFormId == orderFormId.AsPrimitive());
			return form?.LineItems;
		}

		public virtual async Task<IEnumerable<IOrderAddress>> GetOrderAddressesAsync(Guid applicationId, OrderId orderId)
		{
			var order = await FindAsync(applicationId, orderId);
			return order.Addresses;
		}

		public virtual async Task<IEnumerable<IPayment>> GetOrderPaymentsAsync(Guid applicationId, OrderId orderId, OrderFormId orderFormId)
		{
			var order = await FindAsync(applicationId, orderId);
			// As with line items, an unknown form id returns null.
			var form = order.OrderForms.FirstOrDefault(x => x.OrderFormId == orderFormId.AsPrimitive());
			return form?.Payments;
		}

		public virtual async Task<IOrderGroup> FindAsync(Guid applicationId, OrderId orderId)
		{
			return await this.FindAsync(applicationId, orderId, false);
		}

		/// <summary>
		/// With ignoreCache the order is reloaded and the fresh result is written back, which
		/// refreshes the cache for later callers. Otherwise GetOrCreate runs the loader only when
		/// the key is absent.
		/// </summary>
		public virtual async Task<IOrderGroup> FindAsync(Guid applicationId, OrderId orderId, bool ignoreCache)
		{
			var cacheKey = OrderCacheHelper.BuildCacheKey(applicationId, orderId);

			if (ignoreCache)
			{
				var result = await this.FindAsyncWithoutCache(applicationId, orderId);
				await this._cacheService.Set(cacheKey, result);
				return result;
			}

			return await this._cacheService.GetOrCreate(cacheKey,
				async () => await this.FindAsyncWithoutCache(applicationId, orderId));
		}


		/// <summary>
		/// Resolves the order number to an id through the repository, then reads the full order by
		/// id through the cache. An unknown number throws ArgumentException with "OrderNotFound".
		/// </summary>
		public virtual async Task<IOrderGroup> FindAsync(Guid applicationId, string orderNumber)
		{
			var baseOrderEntity = await this._orderRepository.FindAsync(applicationId, orderNumber);
			if (baseOrderEntity == null)
			{
				throw new ArgumentException("OrderNotFound");
			}
			return await this.FindAsync(applicationId, (OrderId)baseOrderEntity.Id);
		}

		/// <summary>
		/// Defaults to the full detail read.
		/// </summary>
		public virtual async Task<IOrderGroup> FindByUserAsync(Guid applicationId, Guid id, RequestUser actor)
		{
			return await this.FindByUserAsync(applicationId, id, true, actor);
		}

		/// <summary>
		/// The repository lookup is scoped to the actor's user id, so an order of another customer
		/// is reported as not found. With isGetAllDetail false, only the group entity from that
		/// lookup is mapped, which skips the cache and the detail load.
		/// </summary>
		public virtual async Task<IOrderGroup> FindByUserAsync(Guid applicationId, Guid id, bool isGetAllDetail, RequestUser actor)
		{
			var baseOrderEntity = await this._orderRepository.FindByUserAsync(applicationId, id, actor.UserId.ToString());
			if (baseOrderEntity == null)
			{
				throw new ArgumentException("OrderNotFound");
			}

			if (isGetAllDetail)
			{
				return await FindAsync(applicationId, (OrderId)baseOrderEntity.Id);
			}

			return await this._orderGroupFactory.MapperOrder(baseOrderEntity);
		}

		/// <summary>
		/// Loads the group and all of its parts in one repository call and maps each kind with its
		/// factory. Line items and payments are then attached to the form whose OrderFormId they
		/// carry. Example: forms F1 and F2 with items tagged F1, F1 and F2 give F1 two items and F2
		/// one; an item whose form id matches no form is left out. Returns null when the group
		/// entity is missing.
		/// </summary>
		public virtual async Task<OrderGroup?> FindOrderGroupDetailAsync(Guid applicationId, Guid orderId)
		{
			var entity = await _orderRepository.FindOrderGroupDetailAsync(applicationId, orderId);
			if (entity.OrderGroup == null) return null;

			var order = await _orderGroupFactory.MapperOrder(entity.OrderGroup);
			var entityForms = await _orderFormFactory.ConvertEntityToOrderForm(entity.OrderForms);
			var entityAddresses = await _orderAddressFactory.MapperOrderAddress(entity.Addresses);
			var entityLineItems = await _orderLineItemFactory.MapperOrderLineItem(entity.LineItems);
			var entityPayments = await _orderPaymentFactory.ConvertEntityToOrderPayment(entity.Payments);

			// Addresses belong to the group, not to a form, so they are attached as they are.
			order.AddressEntities = entityAddresses;
			var forms = new List<OrderForm>();

			foreach (var form in entityForms)
			{
				var lineItems = new List<OrderLineItem>();
				foreach (var lineItem in entityLineItems.Where(x => x.OrderFormId == form.OrderFormId))
				{
					lineItems.Add(lineItem);
				}
				form.LineItemEntities = lineItems;

				var payments = new List<OrderPayment>();
				foreach (var payment in entityPayments.Where(x => x.OrderFormId == form.OrderFormId))
				{
					payments.Add(payment);
				}
				form.PaymentEntities = payments;

				forms.Add(form);
			}

			order.OrderFormEntities = forms;

			return order;
		}
		public virtual async Task<IOrderForm?> FindOrderFormAsync(Guid applicationId, OrderId orderId,
			OrderFormId orderFormId)
		{
			var order = await FindAsync(applicationId, orderId);

			// Null when the order has no form with that id.
			return order.OrderForms.FirstOrDefault(x => x.OrderFormId == orderFormId.AsPrimitive());
		}

		public virtual async Task<IOrderForm?> FindByTypeAsync(Guid applicationId, OrderId orderId,
			string orderType)
		{
			var order = await FindAsync(applicationId, orderId);
			// Only the first form of that type is returned, even if several forms share it.
			return order.OrderForms.FirstOrDefault(x => x.Type == orderType);
		}

		/// <summary>
		/// Defaults to loading the form's line items as well.
		/// </summary>
		public virtual async Task<IOrderForm?> FindOrderFormByPaymentAsync(Guid applicationId, OrderPaymentId paymentId)
		{
			return await this.FindOrderFormByPaymentAsync(applicationId, paymentId, true);
		}

		/// <summary>
		/// Goes from the payment to its form without loading the order or using the cache. An
		/// unknown payment returns null, while FindOrderPaymentAsync by payment id throws instead.
		/// </summary>
		public virtual async Task<IOrderForm?> FindOrderFormByPaymentAsync(Guid applicationId, OrderPaymentId paymentId,
			bool getLineItems)
		{
			var paymentEntity = await _orderPaymentRepository.FindAsync(applicationId, paymentId);

			if (paymentEntity != null)
			{
				var orderFormEntity = await _orderFormRepository.FindAsync(applicationId, paymentEntity.OrderFormId);
				return await _orderFormFactory.ConvertEntityToOrderForm(orderFormEntity, false, getLineItems);
			}

			return null;
		}

		public virtual async Task<ILineItem?> FindOrderLineItemAsync(Guid applicationId, OrderId orderId,
			OrderFormId orderFormId, OrderLineItemId lineItemId)
		{
			var order = await FindAsync(applicationId, orderId);
			var form = order.OrderForms.FirstOrDefault(x => x.OrderFormId == orderFormId.AsPrimitive());
			// Null when either the form or the line item is missing.
			return form?.LineItems.FirstOrDefault(x => x.LineItemId == lineItemId.AsPrimitive());
		}

		public virtual async Task<IOrderAddress?> FindOrderAddressAsync(Guid applicationId, OrderId orderId,
			OrderAddressId addressId)
		{
			var order = await FindAsync(applicationId, orderId);
			return order.Addresses.FirstOrDefault(x => x.OrderAddressId == addressId.AsPrimitive());
		}

		public virtual async Task<IPayment?> FindOrderPaymentAsync(Guid applicationId, OrderId orderId,
			OrderFormId orderFormId, OrderPaymentId paymentId)
		{
			var order = await FindAsync(applicationId, orderId);
			var form = order.OrderForms.FirstOrDefault(x => x.OrderFormId == orderFormId.AsPrimitive());
			// Null when either the form or the payment is missing.
			return form?.Payments.FirstOrDefault(x => x.PaymentId == paymentId.AsPrimitive());
		}

		/// <summary>
		/// A missing payment throws ArgumentException with "OrderPaymentNotFound".
		/// </summary>
		public virtual async Task<IPayment?> FindOrderPaymentAsync(Guid applicationId, OrderPaymentId paymentId)
		{
			var payment = await _orderPaymentRepository.FindAsync(applicationId, paymentId);
			if (payment == null)
			{
				throw new ArgumentException("OrderPaymentNotFound");
			}

			return await _orderPaymentFactory.ConvertEntityToOrderPayment(payment);
		}
		#endregion


		#region Save
		/// <summary>
		/// Goes to the batch save with isSaveAllDetails false, so only the group row is written.
		/// Null comes back when the order is not an OrderGroup instance, because SaveOrderAsync
		/// skips those.
		/// </summary>
		public virtual async Task<IOrderGroup> SaveAsync(Guid applicationId, IOrderGroup order, RequestUser actor)
		{
			return (await SaveAsync(applicationId, new[] { order }, actor)).FirstOrDefault();
		}

		public virtual async Task<IOrderGroup> SaveAsync(Guid applicationId, IOrderGroup order, bool isSaveAllDetails, RequestUser actor)
		{
			return (await SaveOrderAsync(applicationId, new[] { order }, isSaveAllDetails, actor)).FirstOrDefault();
		}

		/// <summary>
		/// Header-only batch save: forms, addresses and their children in the models are not
		/// written.
		/// </summary>
		public virtual Task<IEnumerable<IOrderGroup>> SaveAsync(Guid applicationId, IEnumerable<IOrderGroup> orders, RequestUser actor)
		{
			return this.SaveOrderAsync(applicationId, orders, false, actor);
		}

		public virtual Task<IEnumerable<IOrderGroup>> SaveAsync(Guid applicationId, IEnumerable<IOrderGroup> orders, bool isSaveAllDetails, RequestUser actor)
		{
			return this.SaveOrderAsync(applicationId, orders, isSaveAllDetails, actor);
		}

		public virtual async Task<IOrderGroup> SaveOrderDetailAsync(Guid applicationId, IOrderGroup order, RequestUser actor)
		{
			return (await SaveOrderDetailAsync(applicationId, new[] { order }, actor)).FirstOrDefault();
		}

		/// <summary>
		/// Same batch save with isSaveAllDetails true. Forms with their line items and payments,
		/// and addresses, are written, and stored ones missing from the input are pruned.
		/// </summary>
		public virtual async Task<IEnumerable<IOrderGroup>> SaveOrderDetailAsync(Guid applicationId, IEnumerable<IOrderGroup> orders, RequestUser actor)
		{
			return await SaveOrderAsync(applicationId, orders, true, actor);
		}

		/// <summary>
		/// Defaults to keeping stored forms that are not in the input.
		/// </summary>
		public virtual Task<IEnumerable<IOrderForm>> SaveOrderFormsAsync(Guid applicationId, OrderId orderId, IEnumerable<IOrderForm> orderForms, RequestUser actor)
		{
			return this.SaveOrderFormsAsync(applicationId, orderId, orderForms, false, actor);
		}

		/// <summary>
		/// Loads the stored order entity, not the cached model, so both interceptor sets receive
		/// the repository entity. Missing order throws "OrderNotFound" before any interceptor runs.
		/// </summary>
		public virtual async Task<IEnumerable<IOrderForm>> SaveOrderFormsAsync(Guid applicationId, OrderId orderId, IEnumerable<IOrderForm> orderForms, bool deleteExistForms, RequestUser actor)
		{
			var order = await _orderRepository.FindAsync(applicationId, orderId);
			if (order == null)
			{
				throw new ArgumentException("OrderNotFound");
			}

			foreach (var beforeSaveInterceptor in _baseOrderBeforeSaveInterceptors.OrderBy(x => x.Order))
			{
				await beforeSaveInterceptor.Intercept(order, actor);
			}

			// Each incoming form is stamped with the application and stored order id before
			// mapping, so forms built without them still attach to this order.
			foreach (var orderForm in orderForms)
			{
				orderForm.ApplicationId = applicationId;
				orderForm.OrderId = order.Id;
			}

			var entities = _orderFormFactory.ConvertIOrderFormToOrderForm(orderForms);
			// SaveOrderForms also saves each form's line items and payments and passes
			// deleteExistForms on as their delete flag.
			var res = await this.SaveOrderForms(applicationId, orderId, entities, deleteExistForms, actor);
			InvalidCache(applicationId, (OrderId)order.Id);
			foreach (var saveInterceptor in _baseOrderAfterSavedInterceptors.OrderBy(x => x.Order))
			{
				await saveInterceptor.Intercept(order, actor);
			}

			return res;
		}

		/// <summary>
		/// Deletes the form's line items before the form row itself. No interceptors run on this
		/// path; only the cache entry is removed.
		/// </summary>
		public virtual async Task<IOrderForm?> RemoveOrderFormAsync(Guid applicationId, OrderId orderId, OrderFormId orderFormId, RequestUser actor)
		{
			var lineItems = await this._orderLineItemRepository.GetByOrderFormAsync(applicationId, orderFormId);
			var lineItemIds = lineItems.Select(lineItem => lineItem.LineItemId);

			await this._orderLineItemRepository.DeleteAsync(applicationId, lineItemIds, actor.UserId);
			var deletedEntities = await this._orderFormRepository.DeleteAsync(applicationId, new[] { orderFormId.AsPrimitive() }, actor.UserId);
			InvalidCache(applicationId, orderId);
			return await this._orderFormFactory.ConvertEntityToOrderForm(deletedEntities.FirstOrDefault());
		}

		/// <summary>
		/// Looks the form up by type in the repository, then removes it by id through the overload
		/// above.
		/// </summary>
		public virtual async Task<IOrderForm?> RemoveOrderFormAsync(Guid applicationId, OrderId orderId, string orderType, RequestUser actor)
		{
			var orderForm = await this._orderFormRepository.FindByTypeAsync(applicationId, orderId, orderType);
			// No form of that type: nothing is removed and null says so.
			if (orderForm == null) return null;
			return await this.RemoveOrderFormAsync(applicationId, orderId, orderForm.OrderFormId, actor);
		}
		/// <summary>
		/// Defaults to keeping stored addresses that are not in the input.
		/// </summary>
		public virtual Task<IEnumerable<IOrderAddress>> SaveOrderAddressesAsync(Guid applicationId, OrderId orderId, IEnumerable<IOrderAddress> orderAddresses, RequestUser actor)
		{
			return this.SaveOrderAddressesAsync(applicationId, orderId, orderAddresses, false, actor);
		}

		/// <summary>
		/// Same guard, interceptor and cache order as SaveOrderFormsAsync. The addresses are mapped
		/// with AutoMap rather than the address factory before saving.
		/// </summary>
		public virtual async Task<IEnumerable<IOrderAddress>> SaveOrderAddressesAsync(Guid applicationId, OrderId orderId, IEnumerable<IOrderAddress> orderAddresses, bool deleteExistAddresses, RequestUser actor)
		{
			var order = await _orderRepository.FindAsync(applicationId, orderId);
			if (order == null)
			{
				throw new ArgumentException("OrderNotFound");
			}

			foreach (var beforeSaveInterceptor in _baseOrderBeforeSaveInterceptors.OrderBy(x => x.Order))
			{
				await beforeSaveInterceptor.Intercept(order, actor);
			}

			var entities = orderAddresses.Select(x => x.AutoMap<IOrderAddress, OrderAddress>());
			var res = await this.SaveOrderAddresses(applicationId, orderId, entities, deleteExistAddresses, actor);
			InvalidCache(applicationId, (OrderId)order.Id);
			foreach (var saveInterceptor in _baseOrderAfterSavedInterceptors.OrderBy(x => x.Order))
			{
				await saveInterceptor.Intercept(order, actor);
			}

			return res;
		}

		/// <summary>
		/// Defaults to keeping stored line items that are not in the input.
		/// </summary>
		public virtual Task<IEnumerable<ILineItem>> SaveOrderLineItemAsync(Guid applicationId, OrderId orderId, OrderFormId orderFormId, IEnumerable<ILineItem> orderLineItems, RequestUser actor)
		{
			return this.SaveOrderLineItemAsync(applicationId, orderId, orderFormId, orderLineItems, false, actor);
		}

		/// <summary>
		/// Checks that the form exists but does not load the order, and runs no interceptors; only
		/// the cache entry is removed after the save.
		/// </summary>
		public virtual async Task<IEnumerable<ILineItem>> SaveOrderLineItemAsync(Guid applicationId, OrderId orderId, OrderFormId orderFormId, IEnumerable<ILineItem> orderLineItems, bool deleteExistLineItems, RequestUser actor)
		{
			var orderForm = await _orderFormRepository.FindAsync(applicationId, orderFormId);
			if (orderForm == null)
			{
				throw new ArgumentException("OrderFormNotFound");
			}
			var lineItems = orderLineItems.Select(x => x.AutoMap<ILineItem, OrderLineItem>());

			var resUpdateOrderLineItem =
				await this.SaveOrderLineItems(applicationId, orderId, orderFormId, lineItems, deleteExistLineItems, actor);
			InvalidCache(applicationId, orderId);
			return resUpdateOrderLineItem;
		}

		/// <summary>
		/// Defaults to keeping stored payments that are not in the input.
		/// </summary>
		public virtual Task<IEnumerable<IPayment>> SaveOrderPaymentsAsync(Guid applicationId, OrderId orderId, OrderFormId orderFormId, IEnumerable<IPayment> payments, RequestUser actor)
		{
			return this.SaveOrderPaymentsAsync(applicationId, orderId, orderFormId, payments, false, actor);
		}

		/// <summary>
		/// The order is read through FindAsync. A cart is turned into an order before the form
		/// check, so that change is already saved even when the form id then turns out to be
		/// unknown and "OrderFormNotFound" is thrown.
		/// </summary>
		public virtual async Task<IEnumerable<IPayment>> SaveOrderPaymentsAsync(Guid applicationId, OrderId orderId, OrderFormId orderFormId, IEnumerable<IPayment> payments, bool deleteExistPayments, RequestUser actor)
		{
			var orderGroup = await this.FindAsync(applicationId, orderId);
			if (orderGroup == null)
			{
				throw new ArgumentException("OrderNotFound");
			}

			await ConvertCartToOrderIfNeeded(applicationId, orderGroup, payments, actor);

			var orderForm = await _orderFormRepository.FindAsync(applicationId, orderFormId);
			if (orderForm == null)
			{
				throw new ArgumentException("OrderFormNotFound");
			}

			// AutoMap results that are null are dropped, so the saved list can be shorter than the
			// input.
			var orderPayments = payments.Select(x => x.AutoMap<IPayment, OrderPayment>()).Where(x => x != null).ToList();
			foreach (var payment in orderPayments)
			{
				// Empty order id, form id and customer id on a payment are taken from this call
				// and from the group's customer.
				if (payment.OrderId == Guid.Empty)
				{
					payment.OrderId = (Guid)orderId;
				}

				if (payment.OrderFormId == Guid.Empty)
				{
					payment.OrderFormId = (Guid)orderFormId;
				}

				if (string.IsNullOrEmpty(payment.CustomerId))
				{
					payment.CustomerId = orderGroup.CustomerId;
				}
			}


			var res = await this.SaveOrderPayments(applicationId, orderId, orderFormId, orderPayments, deleteExistPayments, actor);
			InvalidCache(applicationId, orderId);
			return res;
		}
		#endregion



		#region Update
		public virtual async Task<IOrderGroup> PatchUpdateAsync(Guid applicationId, OrderPatchRequestModel order, RequestUser actor)
		{
			return (await this.PatchUpdateAsync(applicationId, new[] { order }, actor)).FirstOrDefault();
		}

		/// <summary>
		/// Every order is checked and passed to before-save interceptors first, so a missing order
		/// or an interceptor exception stops the batch before anything is written. The repository
		/// patch then runs once for the whole batch.
		/// </summary>
		public virtual async Task<IEnumerable<IOrderGroup>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderPatchRequestModel> orders, RequestUser actor)
		{
			foreach (var order in orders)
			{
				BaseOrderEntity exist = await _orderRepository.FindAsync(applicationId, order.Id);
				if (exist == null)
				{
					throw new ArgumentException("OrderNotFound");
				}

				foreach (var beforeSaveInterceptor in _baseOrderBeforeSaveInterceptors.OrderBy(x => x.Order))
				{
					await beforeSaveInterceptor.Intercept(exist, actor);
				}
			}

			var res = await _orderRepository.PatchUpdateAsync(applicationId, orders, actor.UserId);

			// Each patched entity gets its after-saved interceptors before its cache key is
			// removed.
			foreach (BaseOrderEntity exist in res)
			{
				foreach (var saveInterceptor in _baseOrderAfterSavedInterceptors.OrderBy(x => x.Order))
				{
					await saveInterceptor.Intercept(exist, actor);
				}

				InvalidCache(applicationId, (OrderId)exist.Id);
			}

			// The result is mapped from the repository's patched entities, not from the request
			// models.
			return await this._orderGroupFactory.MapperOrder(res);
		}

		/// <summary>
		/// Form patches are stamped with the route order id before the repository patch, which
		/// overrides any order id they carried. After the cache is removed and interceptors run,
		/// each patched form's line items are reloaded from the repository so the result includes
		/// them.
		/// </summary>
		public virtual async Task<IEnumerable<IOrderForm>> PatchUpdateOrderFormAsync(Guid applicationId, OrderId orderId, IEnumerable<OrderFormPatchUpdateModel> orderForms, RequestUser actor)
		{
			var order = await _orderRepository.FindAsync(applicationId, orderId);
			if (order == null)
			{
				throw new ArgumentException("OrderNotFound");
			}

			foreach (var beforeSaveInterceptor in _baseOrderBeforeSaveInterceptors.OrderBy(x => x.Order))
			{
				await beforeSaveInterceptor.Intercept(order, actor);
			}
			orderForms.ForEach(x => x.OrderId = orderId);
			var updatedOrderForms = await _orderFormRepository.PatchUpdateAsync(applicationId, orderForms, actor.UserId);
			InvalidCache(applicationId, (OrderId)order.Id);
			foreach (var saveInterceptor in _baseOrderAfterSavedInterceptors.OrderBy(x => x.Order))
			{
				await saveInterceptor.Intercept(order, actor);
			}

			var res = await this._orderFormFactory.ConvertEntityToOrderForm(updatedOrderForms);
			foreach (var orderForm in res)
			{
				var lineItems = await _orderLineItemRepository.GetByOrderFormAsync(applicationId, orderForm.OrderFormId);
				orderForm.LineItemEntities = await this._orderLineItemFactory.MapperOrderLineItem(lineItems);
			}

			return res;
		}

		/// <summary>
		/// Same guard and interceptor order as the form patch; each line item patch is stamped with
		/// the route order id.
		/// </summary>
		public virtual async Task<IEnumerable<ILineItem>> PatchUpdateOrderLineItemAsync(Guid applicationId, OrderId orderId, IEnumerable<OrderLineItemPatchUpdateModel> orderLineItems, RequestUser actor)
		{
			var order = await _orderRepository.FindAsync(applicationId, orderId);
			if (order == null)
			{
				throw new ArgumentException("OrderNotFound");
			}

			foreach (var beforeSaveInterceptor in _baseOrderBeforeSaveInterceptors.OrderBy(x => x.Order))
			{
				await beforeSaveInterceptor.Intercept(order, actor);
			}
			orderLineItems.ForEach(x => x.OrderId = orderId);
			var res = await _orderLineItemRepository.PatchUpdateAsync(applicationId, orderLineItems, actor.UserId);
			InvalidCache(applicationId, (OrderId)order.Id);
			foreach (var saveInterceptor in _baseOrderAfterSavedInterceptors.OrderBy(x => x.Order))
			{
				await saveInterceptor.Intercept(order, actor);
			}

			return await this._orderLineItemFactory.MapperOrderLineItem(res);
		}

		/// <summary>
		/// Same pattern for addresses: check order, before-save interceptors, stamp order id,
		/// patch, remove cache, after-saved interceptors.
		/// </summary>
		public virtual async Task<IEnumerable<IOrderAddress>> PatchUpdateOrderAddressesByOrderAsync(Guid applicationId, OrderId orderId, IEnumerable<OrderAddressPatchUpdateModel> orderAddresses, RequestUser actor)
		{
			var order = await _orderRepository.FindAsync(applicationId, orderId);
			if (order == null)
			{
				throw new ArgumentException("OrderNotFound");
			}

			foreach (var beforeSaveInterceptor in _baseOrderBeforeSaveInterceptors.OrderBy(x => x.Order))
			{
				await beforeSaveInterceptor.Intercept(order, actor);
			}

			orderAddresses.ForEach(x => x.OrderId = orderId);
			var res = await _orderAddressRepository.PatchUpdateAsync(applicationId, orderAddresses, actor.UserId);
			InvalidCache(applicationId, (OrderId)order.Id);
			foreach (var saveInterceptor in _baseOrderAfterSavedInterceptors.OrderBy(x => x.Order))
			{
				await saveInterceptor.Intercept(order, actor);
			}

			return await _orderAddressFactory.MapperOrderAddress(res);
		}

		/// <summary>
		/// Same pattern for payments; the patches are stamped with the route order id before the
		/// repository patch.
		/// </summary>
		public virtual async Task<IEnumerable<IPayment>> PatchUpdateOrderPaymentsByOrderAsync(Guid applicationId, OrderId orderId, IEnumerable<OrderPaymentPatchUpdateModel> orderPayments, RequestUser actor)
		{
			var order = await _orderRepository.FindAsync(applicationId, orderId);
			if (order == null)
			{
				throw new ArgumentException("OrderNotFound");
			}

			foreach (var beforeSaveInterceptor in _baseOrderBeforeSaveInterceptors.OrderBy(x => x.Order))
			{
				await beforeSaveInterceptor.Intercept(order, actor);
			}

			orderPayments.ForEach(x => x.OrderId = orderId);
			var res = await _orderPaymentRepository.PatchUpdateAsync(applicationId, orderPayments, actor.UserId);
			InvalidCache(applicationId, (OrderId)order.Id);
			foreach (var saveInterceptor in _baseOrderAfterSavedInterceptors.OrderBy(x => x.Order))
			{
				await saveInterceptor.Intercept(order, actor);
			}

			return await _orderPaymentFactory.ConvertEntityToOrderPayment(res);
		}

		#endregion

		/// <summary>
		/// Deletes children before the group, in this order: addresses, forms, line items,
		/// payments, then the group row. After-deleted interceptors receive the deleted entity
		/// returned by the repository. The FindAsync check may fill the cache just before the key
		/// is removed again.
		/// </summary>
		public virtual async Task<IOrderGroup> DeleteAsync(Guid applicationId, OrderId orderId, RequestUser actor)
		{
			var order = await FindAsync(applicationId, orderId);
			if (order == null)
			{
				throw new ArgumentException("OrderNotFound");
			}


			var orderAddresses = await _orderAddressRepository.GetByOrderAsync(applicationId, orderId);
			await _orderAddressRepository.DeleteAsync(applicationId, orderAddresses.Select(x => x.OrderAddressId), actor.UserId);

			var orderForms = await _orderFormRepository.GetByOrderAsync(applicationId, orderId);
			await _orderFormRepository.DeleteAsync(applicationId, orderForms.Select(x => x.OrderFormId), actor.UserId);


			var orderLineItems = await _orderLineItemRepository.GetByOrderAsync(applicationId, orderId);
			await _orderLineItemRepository.DeleteAsync(applicationId, orderLineItems.Select(x => x.LineItemId), actor.UserId);


			var orderPayments = await _orderPaymentRepository.GetByOrderAsync(applicationId, orderId);
			await _orderPaymentRepository.DeleteAsync(applicationId, orderPayments.Select(x => x.PaymentId), actor.UserId);

			var orderDeleted = await _orderRepository.DeleteAsync(applicationId, orderId, actor.UserId);
			InvalidCache(applicationId, orderId);
			foreach (var deleteInterceptor in _baseOrderAfterDeletedInterceptors.OrderBy(x => x.Order))
			{
				await deleteInterceptor.Intercept(orderDeleted, actor);
			}

			return await this._orderGroupFactory.MapperOrder(orderDeleted);
		}

		/// <summary>
		/// Removing the key is enough for the next FindAsync to reload; nothing is written back
		/// here.
		/// </summary>
		public virtual void InvalidCache(Guid applicationId, OrderId orderId)
		{
			var cacheKey = OrderCacheHelper.BuildCacheKey(applicationId, orderId);
			this._cacheService.Remove(cacheKey);

		}

		/// <summary>
		/// Keeps an existing number. Otherwise it asks the sequence service for the next value
		/// under the code "PO" and returns an empty string when no response comes back.
		/// </summary>
		public virtual async Task<string> GetOrCreateOrderNumber(Guid applicationId, IOrderGroup orderGroup)
		{

			if (string.IsNullOrEmpty(orderGroup.OrderNumber))
			{
				var response = await _sequenceService.GetNextSequenceByCode(applicationId,
					"PO", true);
				if (response != null)
				{
					return response.Value;
				}

				return string.Empty;
			}

			return orderGroup.OrderNumber;
		}

		#region Protected non-override method
		/// <summary>
		/// Builds one patch model per line item through the factory, then copies the line item id
		/// and the order's id, status, customer id and customer name onto it, so each line item
		/// carries the order's header values.
		/// </summary>
		protected virtual async Task<IEnumerable<OrderLineItemPatchUpdateModel>> CreateOrderLineItemEntities(
			IEnumerable<OrderLineItem> lineItems, IOrderGroup order)
		{
			var retVal = new List<OrderLineItemPatchUpdateModel>();
			foreach (var lineItem in lineItems)
			{
				var entity = await _orderLineItemFactory.MapperOrderLineItemPatchUpdateModel(lineItem);
				entity.LineItemId = lineItem.LineItemId;
				entity.OrderId = order.Id;
				entity.StatusObj = order.StatusEnumObj;
				entity.CustomerId = order.CustomerId;
				entity.CustomerName = order.CustomerName;
				retVal.Add(entity);
			}
			return retVal;
		}

		#endregion

		#region Protected virtual method


		/// <summary>
		/// Loader that FindAsync uses on a cache miss; overriding it changes what every cached read
		/// returns.
		/// </summary>
		protected virtual async Task<OrderGroup?> FindAsyncWithoutCache(Guid applicationId, OrderId orderId)
		{
			return await FindOrderGroupDetailAsync(applicationId, orderId);
		}
		#endregion

		#region Non Public method

		/// <summary>
		/// A null form list returns null without touching storage. Blank form types become
		/// "Default", and every form entity is tied to the given order id before saving.
		/// </summary>
		protected virtual async Task<IEnumerable<IOrderForm>?> SaveOrderForms(Guid applicationId, OrderId orderId,
			IEnumerable<OrderForm>? orderForms, bool deleteExistForms, RequestUser actor)
		{
			if (orderForms != null)
			{
				var orderFormsEntities = await this._orderFormFactory.ConvertOrderFormToEntity(orderForms);

				foreach (var formEntity in orderFormsEntities)
				{
					if (string.IsNullOrWhiteSpace(formEntity.Type))
					{
						formEntity.Type = "Default";
					}

					formEntity.OrderId = (Guid)orderId;
				}

				// With the delete flag, all stored form ids start as candidates for deletion. An
				// incoming form's id is taken off the list when some stored form shares its id,
				// order number, name or type, and the ids left are deleted before the save. An
				// empty incoming list deletes nothing.
				if (deleteExistForms)
				{
					var orderFormEntities =
						(await this._orderFormRepository.GetByOrderAsync(applicationId, orderId)).ToList();

					if (orderFormsEntities != null && orderFormsEntities.Any())
					{
						var orderFormsCheckExist = orderFormEntities.Select(x => x.OrderFormId).ToList();

						foreach (var formEntity in orderFormsEntities)
						{
							if (orderFormEntities.Any(x =>
								   x.OrderFormId == formEntity.OrderFormId ||
								   x.OrderNumber == formEntity.OrderNumber ||
								   x.Name == formEntity.Name ||
								   x.Type == formEntity.Type))
							{
								orderFormsCheckExist.Remove(formEntity.OrderFormId);
							}
						}

						if (orderFormsCheckExist.Any())
						{
							await this._orderFormRepository.DeleteAsync(applicationId, orderFormsCheckExist, actor.UserId);
						}
					}
				}

				var orderFormsRes = await this._orderFormRepository.SaveAsync(applicationId, orderFormsEntities, actor.UserId);

				// Children are saved after the form rows, each under the input form's OrderFormId,
				// and the delete flag is passed on so each form's stored items and payments are
				// pruned too.
				foreach (var form in orderForms)
				{
					var orderFormId = form.OrderFormId;
					if (form.LineItemEntities != null)
					{
						await SaveOrderLineItems(applicationId, orderId, orderFormId, form.LineItemEntities,
							deleteExistForms, actor);
					}

					if (form.PaymentEntities != null)
					{
						await SaveOrderPayments(applicationId, orderId, orderFormId, form.PaymentEntities,
							deleteExistForms, actor);
					}
				}

				InvalidCache(applicationId, orderId);
				return await _orderFormFactory.ConvertEntityToOrderForm(orderFormsRes);
			}

			return null;
		}

		/// <summary>
		/// A null list returns null. Example with the flag: stored addresses X and Y with incoming
		/// Y and Z delete X, update Y and add Z. With the flag and an empty incoming list, every
		/// stored address is deleted, because no id is taken off the list.
		/// </summary>
		protected virtual async Task<IEnumerable<IOrderAddress>?> SaveOrderAddresses(Guid applicationId,
			OrderId orderId,
			IEnumerable<OrderAddress>? addresses, bool deleteExistAddresses, RequestUser actor)
		{
			if (addresses != null)
			{
				var orderAddresses = await this._orderAddressFactory.MapperOrderAddressEntity(addresses);
				if (deleteExistAddresses)
				{
					var orderAddressesExist =
						await this._orderAddressRepository.GetByOrderAsync(applicationId, orderId);
					var orderAddressesExistIds = orderAddressesExist.Select(x => x.OrderAddressId).ToList();



					if (orderAddresses != null && orderAddresses.Any())
					{
						orderAddresses.ForEach(o =>
						{
							if (orderAddressesExistIds.Contains(o.OrderAddressId))
							{
								orderAddressesExistIds.Remove(o.OrderAddressId);
							}

							o.OrderId = (Guid)orderId;
						});
					}

					if (orderAddressesExistIds.Any())
					{
						await this._orderAddressRepository.DeleteAsync(applicationId, orderAddressesExistIds, actor.UserId);
					}
				}
				else
				{
					// Without the flag, stored addresses are left alone and the incoming ones are
					// only tied to the order.
					foreach (var item in orderAddresses)
					{
						item.OrderId = (Guid)orderId;
					}
				}

				var addressesRes = await this._orderAddressRepository.SaveAsync(applicationId, orderAddresses,
					actor.UserId);
				InvalidCache(applicationId, orderId);
				return await this._orderAddressFactory.MapperOrderAddress(addressesRes);
			}

			return null;
		}

		/// <summary>
		/// Every converted line item is forced onto the given order and form. Example with the
		/// flag: stored items A, B and C with incoming A and D delete B and C, then save A and D.
		/// An empty incoming list deletes nothing.
		/// </summary>
		protected virtual async Task<IEnumerable<ILineItem>?> SaveOrderLineItems(Guid applicationId, OrderId orderId,
			OrderFormId orderFormId,
			IEnumerable<OrderLineItem> orderLineItems, bool deleteExistLineItems, RequestUser actor)
		{
			if (orderLineItems != null)
			{
				var orderLineItemsEntity =
					await this._orderLineItemFactory.ConvertToLineItemEntity(orderId, orderFormId, orderLineItems);

				foreach (var lineItem in orderLineItemsEntity)
				{
					lineItem.OrderId = (Guid)orderId;
					lineItem.OrderFormId = (Guid)orderFormId;
				}

				if (deleteExistLineItems)
				{
					var orderLineItemsCheckExist = (await this._orderLineItemRepository.GetByOrderFormAsync(applicationId, orderFormId)).Select(x => new LineItemCheckExist { LineItemId = x.LineItemId, ItemId = x.ItemId }).ToList();

					if (orderLineItemsEntity != null && orderLineItemsEntity.Any())
					{
						var orderLineItemIdsNotExistAnyDataNeedUpdate = orderLineItemsCheckExist.Where(x => !orderLineItemsEntity.Select(y => y.LineItemId).Contains(x.LineItemId)).ToList();
						if (orderLineItemIdsNotExistAnyDataNeedUpdate.Any())
						{
							await _orderLineItemRepository.DeleteAsync(applicationId, orderLineItemIdsNotExistAnyDataNeedUpdate.Select(x => x.LineItemId), actor.UserId);
						}
					}
				}

				var res = await this._orderLineItemRepository.SaveAsync(applicationId, orderLineItemsEntity,
					actor.UserId);
				InvalidCache(applicationId, orderId);
				return await this._orderLineItemFactory.MapperOrderLineItem(res);
			}

			return null;

		}

		/// <summary>
		/// Every payment is forced onto the given order and form. With the flag, stored payment ids
		/// are candidates for deletion. An incoming payment's id is taken off the list when a
		/// stored payment has the same id, when any stored payment's status is other than
		/// AwaitingExternalProcessing, or when one shares its non-empty invoice number. Ids left
		/// are deleted, and an empty incoming list deletes nothing.
		/// </summary>
		protected virtual async Task<IEnumerable<IPayment>?> SaveOrderPayments(Guid applicationId, OrderId orderId,
			OrderFormId orderFormId,
			IEnumerable<OrderPayment>? payments, bool deleteExistPayments, RequestUser actor)
		{
			if (payments != null)
			{
				var orderPayments = await this._orderPaymentFactory.MapperOrderPaymentEntity(payments);

				foreach (var orderPayment in orderPayments)
				{
					orderPayment.OrderId = (Guid)orderId;
					orderPayment.OrderFormId = (Guid)orderFormId;
				}

				if (deleteExistPayments)
				{
					var orderFormPaymentsExist =
						(await this._orderPaymentRepository.GetByOrderFormAsync(applicationId, orderFormId)).ToList();
					var orderFormPaymentsIdsExist = orderFormPaymentsExist.Select(x => x.PaymentId).ToList();

					if (orderPayments != null && orderPayments.Any())
					{
						foreach (var payment in orderPayments)
						{
							if (orderFormPaymentsExist.Any(x =>
								    x.PaymentId == payment.PaymentId ||
								    x.StatusEnumObj != PaymentStatusEnum.AwaitingExternalProcessing ||
								    (!string.IsNullOrEmpty(payment.InvoiceNumber) &&
								     x.InvoiceNumber == payment.InvoiceNumber)))
							{
								// A matched stored payment is kept and updated by the save below.
								orderFormPaymentsIdsExist.Remove(payment.PaymentId);
							}
							else
							{
								payment.OrderId = (Guid)orderId;
								payment.OrderFormId = (Guid)orderFormId;
							}
						}

						if (orderFormPaymentsIdsExist.Any())
						{
							await this._orderPaymentRepository.DeleteAsync(applicationId, orderFormPaymentsIdsExist, actor.UserId);
						}
					}
				}

				var paymentsRes = await this._orderPaymentRepository.SaveAsync(applicationId, orderPayments,
					actor.UserId);
				InvalidCache(applicationId, orderId);

				return await _orderPaymentFactory.ConvertEntityToOrderPayment(paymentsRes);
			}

			return null;
		}

		/// <summary>
		/// Only OrderGroup instances are saved; other implementations are skipped and missing from
		/// the result. For each order: fill missing info, convert to an entity, run before-save
		/// interceptors, assign a number, set the last payment date, save the row, optionally save
		/// details, remove the cache entry, then run after-saved interceptors.
		/// </summary>
		protected virtual async Task<IEnumerable<IOrderGroup>> SaveOrderAsync(Guid applicationId, IEnumerable<IOrderGroup> orders, bool isSaveAllDetails, RequestUser actor)
		{
			var res = new List<IOrderGroup>();
			foreach (var order in orders)
			{

				if (order is OrderGroup orderGroup)
				{
					OrderGroupHelper.FillMissingEntityInfo(applicationId, orderGroup);
					var orderEntity = await _orderGroupFactory.ConvertToOrderEntity(orderGroup);

					foreach (var beforeSaveInterceptor in _baseOrderBeforeSaveInterceptors.OrderBy(x => x.Order))
					{
						await beforeSaveInterceptor.Intercept(orderEntity, actor);
					}

					// Only groups of type "Order" without a number get one, and forms without
					// their own number take the same value.
					if (order.Type == "Order" && string.IsNullOrWhiteSpace(order.OrderNumber))
					{
						orderEntity.OrderNumber = await this.GetOrCreateOrderNumber(applicationId, orderGroup);
						
						foreach (var form in orderGroup.OrderFormEntities)
						{
							if (string.IsNullOrWhiteSpace(form.OrderNumber))
							{
								form.OrderNumber = orderEntity.OrderNumber;
							}
						}
					}

					// LastPaymentDate comes from the first Approved payment of the first form of
					// the group's type. A SubmittedTime equal to default(DateTime) is replaced by
					// the current UTC time.
					if (isSaveAllDetails)
					{
						var firstForm = orderGroup.GetFirstForm(orderGroup.Type);
						if (firstForm != null)
						{
							var payment = firstForm.Payments.FirstOrDefault(x =>
								x.StatusEnumObj == PaymentStatusEnum.Approved);
							if (payment != null)
							{
								orderEntity.LastPaymentDate = payment.SubmittedTime == default
									? DateTime.UtcNow
									: payment.SubmittedTime;
							}
						}
					}

					orderEntity = await _orderRepository.SaveAsync(applicationId, orderEntity, actor.UserId);

					// Copies the stored id back onto the caller's order, so a new order learns its
					// id and the detail saves and cache key use it.
					order.Id = orderEntity.Id;
					if (isSaveAllDetails)
					{
						// Details are always saved with the delete flag set here, so stored forms,
						// items, payments and addresses missing from the group are pruned.
						if (orderGroup.OrderFormEntities != null)
						{
							await SaveOrderForms(applicationId, orderEntity.Id, orderGroup.OrderFormEntities, true, actor);
						}

						if (orderGroup.AddressEntities != null)
						{
							await SaveOrderAddresses(applicationId, orderEntity.Id, orderGroup.AddressEntities, true, actor);
						}


					}

					InvalidCache(applicationId, (OrderId)order.Id);
					foreach (var saveInterceptor in _baseOrderAfterSavedInterceptors.OrderBy(x => x.Order))
					{
						await saveInterceptor.Intercept(orderEntity, actor);
					}



					res.Add(order);
				}
			}

			return res;
		}

		/// <summary>
		/// Lưu payment sẽ chuyển giỏ hàng sang đơn hàng
		/// </summary>
		protected virtual async Task<IOrderGroup> ConvertCartToOrderIfNeeded(Guid applicationId, IOrderGroup orderGroup, IEnumerable<IPayment> payments, RequestUser actor)
		{
			// Only a "Cart" group changes; any other type is returned as it came in.
			if (orderGroup.Type == "Cart")
			{
				//convert cart to order
				orderGroup.Type = "Order";
				orderGroup.OrderNumber = await GetOrCreateOrderNumber(applicationId, orderGroup);
				// The name joins the customer name with the local date formatted dd/MM/yyyy.
				orderGroup.Name = "Đơn hàng của " + orderGroup.CustomerName + " ngày " + DateTime.Now.ToString("dd/MM/yyyy");
				if (payments != null && payments.Any())
				{
					// CreatedChannel takes the payment method name of the first payment given.
					var payment = payments.FirstOrDefault();
					if (payment != null)
					{
						orderGroup.CreatedChannel = payment.PaymentMethodName;
					}
				}

				//save order and update order info other form
				await this.SaveOrderAsync(applicationId, new[] { orderGroup }, false, actor);
				await _orderFormRepository.PatchUpdateAsync(applicationId, new List<OrderFormPatchUpdateModel>
				{
					new OrderFormPatchUpdateModel()
					{
						OrderId = (orderGroup.Id),
						OrderFormId = orderGroup.GetFirstForm("Default").OrderFormId,
						OrderNumber = orderGroup.OrderNumber,
						Name = orderGroup.Name
					}
				}, actor.UserId);
			}

			// The same instance is returned, now carrying the changed type, number, name and the
			// stored id.
			return orderGroup;
		}


		#endregion
	}
}
