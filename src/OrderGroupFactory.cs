/*
 * Converts orders between the stored BaseOrderEntity form and the OrderGroup model, and turns
 * OrderGroup and line item patch requests into CartModel and OrderLineItem objects, using
 * AutoMapper configurations built inside the class. When an entity becomes a model, its order
 * forms and addresses can be read from the two repositories with the entity's ApplicationId and
 * the mapped Id, then handed to the injected form and address factories for conversion. The list
 * and page overloads send each element back through the single-item methods with SelectAsync. The
 * reverse and cart mappings read no repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities;
using AutoMapper;

namespace GALREVAN.OrderService.Business
{
    public class OrderGroupFactory : IOrderGroupFactory
    {
        private readonly IOrderFormFactory _orderFormFactory;
        private readonly IOrderAddressFactory _orderAddressFactory;
        /// <summary>
        /// These repositories are read only by the three-argument MapperOrder, and the two
        /// factories above convert what they return.
        /// </summary>
        private readonly IOrderFormRepository _baseOrderFormRepository;
        private readonly IOrderAddressRepository _baseOrderAddressRepository;
        public OrderGroupFactory(
            IOrderFormFactory orderFormFactory,
            IOrderAddressFactory orderAddressFactory,
            IOrderFormRepository baseOrderFormRepository,
            IOrderAddressRepository baseOrderAddressRepository)
        {
            _orderFormFactory = orderFormFactory;
            _orderAddressFactory = orderAddressFactory;
            _baseOrderFormRepository = baseOrderFormRepository;
            _baseOrderAddressRepository = baseOrderAddressRepository;
        }
        #region Mapper Entity & Model

        /// <summary>
        /// Mapper từ Entity -> Model
        /// </summary>
        /// <param name="order">Entity</param>
        /// <returns>Model</returns>
        public virtual async Task<OrderGroup> MapperOrder(BaseOrderEntity order)
        {
            // Both detail flags are true, so each call here, including the list and page overloads
            // that go through it, makes two repository reads per order.
            return await MapperOrder(order, true, true);
        }
        public virtual async Task<OrderGroup> MapperOrder(BaseOrderEntity order, bool getFormsDetail, bool getAddressesDetail)
        {
            var mapper = OrderMapper();
            // Mapping runs first because both lookups below use res.Id, the Id as it lands on the
            // model, paired with the entity's ApplicationId.
            var res = mapper.Map<BaseOrderEntity, OrderGroup>(order);
            if (getFormsDetail)
            {
                // Forms are read and converted before addresses, each awaited in turn. A false
                // flag leaves OrderFormEntities or AddressEntities as the mapper left them.
                var orderForms = await _baseOrderFormRepository.GetByOrderAsync(order.ApplicationId, res.Id);
                res.OrderFormEntities = await _orderFormFactory.ConvertEntityToOrderForm(orderForms);
            }
            if (getAddressesDetail)
            {
                var orderAddresses = await _baseOrderAddressRepository.GetByOrderAsync(order.ApplicationId, res.Id);
                res.AddressEntities = await _orderAddressFactory.MapperOrderAddress(orderAddresses);
            }
            return res;
        }

        /// <summary>
        /// Mapper từ danh sách Entity -> danh sách Model
        /// </summary>
        /// <param name="orders">Entity (danh sách)</param>
        /// <returns>Model (danh sách)</returns>
        public virtual async Task<IEnumerable<OrderGroup>> MapperOrder(IEnumerable<BaseOrderEntity> orders)
        {
            return await orders.SelectAsync(async x => await MapperOrder(x));
        }
        /// <summary>
        /// Mapper từ pagination Entity -> pagination Model
        /// </summary>
        /// <param name="orderPage">Entity (pagination)</param>
        /// <returns>Model (pagination)</returns>
        public virtual async Task<Pagination<OrderGroup>> MapperOrder(Pagination<BaseOrderEntity> orderPage)
        {
            // Paging figures are copied unchanged from the source page: a page of 20 out of 45
            // records still reports 45, while only this page's Content is mapped.
            Pagination<OrderGroup> res = new Pagination<OrderGroup>(orderPage.TotalRecords, orderPage.CurrentPage, orderPage.PageSize);
            var lst = await orderPage.Content.SelectAsync(async x => await MapperOrder(x));
            // The awaited sequence is turned into a list here because Content is assigned a list.
            res.Content = lst.ToList();
            return res;
        }

        /// <summary>
        /// Mapper từ Model -> Entity
        /// </summary>
        /// <param name="orderGroup">Model</param>
        /// <returns>Entity</returns>
        public virtual async Task<BaseOrderEntity> ConvertToOrderEntity(OrderGroup orderGroup)
        {
            // Task.Delay(0) returns an already completed task, so the mapping below runs
            // synchronously and its result is wrapped in the returned Task.
            await Task.Delay(0);
            var mapper = OrderMapper();
            // This uses the same configuration as the forward map and reads no repository.
            return mapper.Map<OrderGroup, BaseOrderEntity>(orderGroup);
        }

        /// <summary>
        /// Mapper từ order model sang order entity
        /// </summary>
        public virtual async Task<IEnumerable<BaseOrderEntity>> MapperOrderEntity(IEnumerable<OrderGroup> orderGroups)
        {
            return await orderGroups.SelectAsync(async x => await ConvertToOrderEntity(x));
        }

        /// <summary>
        /// Mapper từ order sang cart 
        /// </summary>
        public virtual async Task<CartModel> MapperOrderToCartModel(OrderGroup order)
        {
            var mapper = OrderCartMapper();
            // The mapper is built before the await, and the map itself runs synchronously on the
            // calling thread.
            await Task.Delay(0);
            return mapper.Map<OrderGroup, CartModel>(order);
        }


        /// <summary>
        /// Mapper từ order để get cart 
        /// </summary>
        public virtual async Task<IEnumerable<CartModel>> MapperOrderToCartModel(IEnumerable<OrderGroup> orders)
        {
            return await orders.SelectAsync(async x => await MapperOrderToCartModel(x));
        }

        /// <summary>
        /// Mapper từ Model -> Entity
        /// </summary>
        /// <param name="model">Model</param>
        /// <returns>Entity</returns>
        public virtual async Task<OrderLineItem> MapperLineItemPatchToLineItemEntity(LineItemCartPatchRequestModel model)
        {
            // This shares the cart configuration, which also holds the patch request to
            // OrderLineItem map.
            var mapper = OrderCartMapper();            
            await Task.Delay(0);
            return mapper.Map<LineItemCartPatchRequestModel, OrderLineItem>(model);
        }

        /// <summary>
        /// Mapper từ Model -> Entity
        /// </summary>
        /// <param name="models">IEnumerable Model</param>
        /// <returns>IEnumerable Entity</returns>
        public virtual async Task<IEnumerable<OrderLineItem>> MapperLineItemPatchToLineItemEntity(IEnumerable<LineItemCartPatchRequestModel> models)
        {
            return await models.SelectAsync(async x => await MapperLineItemPatchToLineItemEntity(x));
        }

        
        #endregion // Mapper Entity & Model
        #region PRIVATE
        /// <summary>
        /// Cấu hình auto mapper: Entity <-> Model
        /// </summary>
        private IMapper OrderMapper()
        {
            // A new configuration and mapper are built on every call, so no mapping state is kept
            // between calls or shared between instances.
            MapperConfiguration cfg = new MapperConfiguration(config =>
            {
                // With these two settings, null source collections and null source values map to
                // null on the destination instead of empty collections or defaults.
                config.AllowNullCollections = true;
                config.AllowNullDestinationValues = true;
                // MemberList.None turns off the configuration check for unmapped members, so
                // members without a match are left out without error.
                config.CreateMap<BaseOrderEntity, OrderGroup>(MemberList.None);
                config.CreateMap<OrderGroup, BaseOrderEntity>(MemberList.None);
            });
            return cfg.CreateMapper();
        }

        /// <summary>
        /// Cấu hình auto mapper: OrderGroup -> CartModel, LineItemCartPatchRequestModel -> OrderLineItem
        /// </summary>
        private IMapper OrderCartMapper()
        {
            MapperConfiguration cfg = new MapperConfiguration(config =>
            {
                config.AllowNullCollections = true;
                config.AllowNullDestinationValues = true;
                // The condition skips every member whose source value is null, so such members
                // keep the default that the new CartModel gives them.
                config.CreateMap<OrderGroup, CartModel>(MemberList.None)
                        .Ignore(x => x.Addresses)
                        .Ignore(x => x.OrderForms)
                        .ForAllMembers(opts => opts.Condition((src, dest, srcMember) => srcMember != null));
                // Only this direction is configured; mapping an OrderLineItem back to the patch
                // request type is not set up here.
                config.CreateMap<LineItemCartPatchRequestModel, OrderLineItem>(MemberList.None);
            });
            return cfg.CreateMapper();
        }
        #endregion // PRIVATE
    }
}
