/*
 * Converts order forms between stored BaseOrderFormEntity records, OrderForm objects and
 * IOrderForm inputs, using AutoMapper configurations that are built anew on every call. Converting
 * an entity to an OrderForm can also load the form's payments and line items from the
 * repositories, keyed by application id and order form id, and pass them through the payment and
 * line-item factories. Inputs with an empty OrderFormId are given an id before mapping, and that
 * id is written back onto the caller's object. The collection overloads convert each element
 * through the matching single-item method using SelectAsync.
 */
using AutoMapper;
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Interfaces;
using static GALREVAN.Framework.Common.LinqExtensions;


namespace GALREVAN.OrderService.Business
{
    public class OrderFormFactory : IOrderFormFactory
    {
        private readonly IOrderLineItemFactory _orderLineItemFactory;
        private readonly IOrderPaymentFactory _orderPaymentFactory;
        private readonly IOrderPaymentRepository _baseOrderPaymentRepository;
        private readonly IOrderLineItemRepository _baseOrderLineItemRepository;

        public OrderFormFactory(IOrderLineItemFactory orderLineItemFactory, IOrderPaymentFactory orderPaymentFactory, IOrderPaymentRepository baseOrderPaymentRepository, IOrderLineItemRepository baseOrderLineItemRepository)
        {
            _orderLineItemFactory = orderLineItemFactory;
            _orderPaymentFactory = orderPaymentFactory;
            _baseOrderPaymentRepository = baseOrderPaymentRepository;
            _baseOrderLineItemRepository = baseOrderLineItemRepository;
        }
        /// <summary>
        /// Loads both payments and line items.
        /// </summary>
        public virtual async Task<OrderForm?> ConvertEntityToOrderForm(BaseOrderFormEntity orderForm)
        {
            return await ConvertEntityToOrderForm(orderForm, true, true);
        }
        /// <summary>
        /// The repository lookups use res.OrderFormId, the id taken from the mapped result, so they
        /// depend on the mapping copying that id. Payments are fetched and converted before line
        /// items, one await after another. When a flag is false, the matching collection is left as
        /// the mapper set it.
        /// </summary>
        public virtual async Task<OrderForm?> ConvertEntityToOrderForm(BaseOrderFormEntity orderForm, bool getPayments, bool getLineItems)
        {
            var mapper = OrderFormMapper();

            var res = mapper.Map<BaseOrderFormEntity, OrderForm>(orderForm);
            if (getPayments)
            {
                // The payment repository takes the id wrapped in OrderFormId, while the line-item
                // repository takes the raw value.
                var paysByForm = await _baseOrderPaymentRepository.GetByOrderFormAsync(orderForm.ApplicationId, new OrderFormId(res.OrderFormId));
                res.PaymentEntities = await _orderPaymentFactory.ConvertEntityToOrderPayment(paysByForm);
            }

            if (getLineItems)
            {
                var lineItemsByForm = await _baseOrderLineItemRepository.GetByOrderFormAsync(orderForm.ApplicationId, res.OrderFormId);
                res.LineItemEntities = await _orderLineItemFactory.MapperOrderLineItem(lineItemsByForm);
            }

            return res;
        }
        /// <summary>
        /// Every form gets both payments and line items, so each element costs two repository
        /// queries.
        /// </summary>
        public virtual async Task<IEnumerable<OrderForm>> ConvertEntityToOrderForm(IEnumerable<BaseOrderFormEntity> orderForms)
        {
            return await orderForms.SelectAsync(async x =>
            {
                return await ConvertEntityToOrderForm(x);
            });
        }
        public virtual async Task<IEnumerable<OrderForm>> ConvertEntityToOrderForm(IEnumerable<BaseOrderFormEntity> orderForms, bool getPayments, bool getLineItems)
        {
            return await orderForms.SelectAsync(async x =>
            {
                return await ConvertEntityToOrderForm(x, getPayments, getLineItems);
            });
        }
        /// <summary>
        /// Select is deferred: conversion, including id assignment, runs only when the result is
        /// enumerated, and runs again on each enumeration.
        /// </summary>
        public virtual IEnumerable<OrderForm> ConvertIOrderFormToOrderForm(IEnumerable<IOrderForm> orderForms)
        {
            return orderForms.Select(x => ConvertIOrderFormToOrderForm(x));
        }
        public virtual OrderForm ConvertIOrderFormToOrderForm(IOrderForm orderForm)
        {

            var mapper = IOrderFormMapper();
            // A form with a Type gets a deterministic id hashed from ApplicationId, OrderId and
            // Type joined without separators. For example, ApplicationId 1, OrderId 42 and Type
            // "Main" give the string "142Main", so the same typed form always gets the same id. A
            // form without a Type gets a random id.
            if (orderForm.OrderFormId == Guid.Empty)
            {
                if (!String.IsNullOrEmpty(orderForm.Type))
                {
                    // The id is assigned to the input object itself, so the caller sees it after
                    // the call.
                    orderForm.OrderFormId = GuidUtils.GenerateGuidFromString(orderForm.ApplicationId.ToString() + orderForm.OrderId.ToString() + orderForm.Type);
                }
                else
                {
                    orderForm.OrderFormId = Guid.NewGuid();
                }
            }
            return mapper.Map<IOrderForm, OrderForm>(orderForm);
        }
        public virtual BaseOrderFormEntity ConvertIOrderFormToEntity(IOrderForm orderForm)
        {

            var mapper = IOrderFormMapper();
            // Uses the same id rule as ConvertIOrderFormToOrderForm, so both paths give a typed
            // form the same id.
            if (orderForm.OrderFormId == Guid.Empty)
            {
                if (!String.IsNullOrEmpty(orderForm.Type))
                {
                    orderForm.OrderFormId = GuidUtils.GenerateGuidFromString(orderForm.ApplicationId.ToString() + orderForm.OrderId.ToString() + orderForm.Type);
                }
                else
                {
                    orderForm.OrderFormId = Guid.NewGuid();
                }
            }
            return mapper.Map<IOrderForm, BaseOrderFormEntity>(orderForm);
        }
        /// <summary>
        /// Unlike the IOrderForm paths, an empty id here always becomes a random Guid and is never
        /// derived from Type. The id is set synchronously, before the task starts, so it is already
        /// on the input when this method returns. Only the mapping itself runs on the thread pool.
        /// </summary>
        public virtual Task<BaseOrderFormEntity> ConvertOrderFormToEntity(OrderForm orderForm)
        {
            var mapper = OrderFormMapper();
            if (orderForm.OrderFormId == Guid.Empty)
            {
                orderForm.OrderFormId = Guid.NewGuid();
            }
            return Task.Run(() =>
            {
                return mapper.Map<OrderForm, BaseOrderFormEntity>(orderForm);
            });
        }
        /// <summary>
        /// Each element may receive a new random id, as in the single-item overload.
        /// </summary>
        public virtual async Task<IEnumerable<BaseOrderFormEntity>> ConvertOrderFormToEntity(IEnumerable<OrderForm> orderForms)
        {
            return await orderForms.SelectAsync(async x =>
            {
                return await ConvertOrderFormToEntity(x);
            });

        }

        /// <summary>
        /// Maps forms and line items in both directions. MemberList.None turns off configuration
        /// checks for unmapped members. AllowNullCollections keeps null source collections null
        /// rather than making them empty.
        /// </summary>
        private IMapper OrderFormMapper()
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AllowNullCollections = true;
                cfg.AllowNullDestinationValues = true;
                cfg.CreateMap<BaseOrderFormEntity, OrderForm>(MemberList.None);
                cfg.CreateMap<OrderForm, BaseOrderFormEntity>(MemberList.None);
                cfg.CreateMap<BaseOrderLineItemEntity, OrderLineItem>(MemberList.None);
                cfg.CreateMap<OrderLineItem, BaseOrderLineItemEntity>(MemberList.None);
            });

            return config.CreateMapper();
        }
        /// <summary>
        /// For IOrderForm to OrderForm, LineItems and Payments are not copied directly.
        /// LineItemEntities and PaymentEntities are filled through the helper methods below
        /// instead. The map to BaseOrderFormEntity has no such rules.
        /// </summary>
        private IMapper IOrderFormMapper()
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AllowNullCollections = true;
                cfg.AllowNullDestinationValues = true;
                cfg.CreateMap<IOrderForm, OrderForm>(MemberList.None)
                    .Ignore(dest => dest.LineItems)
                    .Ignore(dest => dest.Payments)
                    .ForMember(x => x.LineItemEntities, expression => expression.MapFrom(src => MappingOrderLineItems(src.LineItems)))
                    .ForMember(x => x.PaymentEntities, expression => expression.MapFrom(src => MappingOrderPayments(src.Payments)))
                ;
                cfg.CreateMap<IOrderForm, BaseOrderFormEntity>(MemberList.None);
            });
            return config.CreateMapper();
        }

        /// <summary>
        /// Returns an empty list, never null, when payments is null or empty. A configuration is
        /// built only when there is at least one payment to map.
        /// </summary>
        private IEnumerable<OrderPayment> MappingOrderPayments(IEnumerable<IPayment> payments)
        {
            var mappingPayments = new List<OrderPayment>();
            if (payments != null && payments.Any())
            {
                var config = new MapperConfiguration(cfg =>
                {
                    cfg.AllowNullCollections = true;
                    cfg.AllowNullDestinationValues = true;
                    cfg.CreateMap<ILineItem, OrderLineItem>(MemberList.None);
                    cfg.CreateMap<IPayment, OrderPayment>(MemberList.None);
                });
                var mapper = config.CreateMapper();
                foreach (var payment in payments)
                {
                    mappingPayments.Add(mapper.Map<IPayment, OrderPayment>(payment));
                }
            }
            return mappingPayments;
        }

        /// <summary>
        /// Same pattern as MappingOrderPayments: a null or empty input yields an empty list. Each
        /// item is mapped one by one into a new OrderLineItem.
        /// </summary>
        private IEnumerable<OrderLineItem> MappingOrderLineItems(IEnumerable<ILineItem> lineitems)
        {
            
            var mappingLineItems = new List<OrderLineItem>();
            if (lineitems != null && lineitems.Any())
            {

                var config = new MapperConfiguration(cfg =>
                {
                    cfg.AllowNullCollections = true;
                    cfg.AllowNullDestinationValues = true;
                    cfg.CreateMap<ILineItem, OrderLineItem>(MemberList.None);
                });
                var mapper = config.CreateMapper();
                foreach (var lineitem in lineitems)
                {
                    mappingLineItems.Add(mapper.Map<ILineItem, OrderLineItem>(lineitem));
                }
            }
            return mappingLineItems;
        }

    }
}
