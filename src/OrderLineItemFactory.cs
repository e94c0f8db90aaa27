/*
 * Maps order line items between the stored BaseOrderLineItemEntity form and the OrderLineItem
 * model, and from OrderLineItem to OrderLineItemPatchUpdateModel. Each single-item method builds
 * its own AutoMapper mapper and runs the mapping on the thread pool with Task.Run. The list and
 * page overloads pass each element through those methods with SelectAsync. The overload taking an
 * order id and form id writes both ids onto every line item before converting, so the resulting
 * entities carry them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities;
using AutoMapper;
using GALREVAN.OrderService.Business.Models;

namespace GALREVAN.OrderService.Business
{
    public class OrderLineItemFactory : IOrderLineItemFactory
    {
        /// <summary>
        /// Mapper từ OrderLineItemEntity sang OrderLineItemModel
        /// </summary>
        public virtual Task<OrderLineItem> MapperOrderLineItem(BaseOrderLineItemEntity orderLineItem)
        {
            var mapper = OrderLineItemMapper();
            // The mapper is created on the calling thread and the map runs inside Task.Run; a
            // mapping exception surfaces when the returned task is awaited.
            return Task.Run(() => { return mapper.Map<BaseOrderLineItemEntity, OrderLineItem>(orderLineItem); });
        }

        public virtual async Task<IEnumerable<OrderLineItem>> MapperOrderLineItem(IEnumerable<BaseOrderLineItemEntity> orderLineItems)
        {
            return await orderLineItems.SelectAsync(async x => await MapperOrderLineItem(x));
        }

        /// <summary>
        /// Mapper từ Pagination OrderLineItem entity -> Pagination OrderLineItem Model
        /// </summary>
        public virtual async Task<Pagination<OrderLineItem>> MapperOrderLineItem(Pagination<BaseOrderLineItemEntity> orderLineItemPage)
        {
            // Total, current page and page size are taken as is from the entity page, and only
            // Content is converted.
            Pagination<OrderLineItem> res = new Pagination<OrderLineItem>(orderLineItemPage.TotalRecords, orderLineItemPage.CurrentPage, orderLineItemPage.PageSize);
            var lst = await orderLineItemPage.Content.SelectAsync(async x => await MapperOrderLineItem(x));
            res.Content = lst.ToList();
            return res;
        }

        /// <summary>
        /// Mapper từ OrderLineItemModel sang OrderLineItemEntity
        /// </summary>
        /// <param name="orderLineItemModel">Model</param>
        /// <returns>Entity</returns>
        public virtual Task<BaseOrderLineItemEntity> ConvertToLineItemEntity(OrderLineItem orderLineItemModel)
        {
            var mapper = OrderLineItemMapper();
            return Task.Run(() => { return mapper.Map<OrderLineItem, BaseOrderLineItemEntity>(orderLineItemModel); });
        }

        /// <summary>
        /// Mapper từ orderLineItemModel sang orderLineItemEntity
        /// </summary>
        public virtual Task<IEnumerable<BaseOrderLineItemEntity>> ConvertToLineItemEntity(Guid orderId, Guid orderFormId, IEnumerable<OrderLineItem> orderLineItems)
        {
            // ToList enumerates the input once, and the ids are set on the listed items, which are
            // the same items converted below.
            var list = orderLineItems.ToList();
            list.ForEach(x =>
            {
                // Any OrderId or OrderFormId already on an item is overwritten, so every resulting
                // entity belongs to the given order and form.
                x.OrderId = orderId;
                x.OrderFormId = orderFormId;
            });
            // The task from the list overload is returned without awaiting it here.
            return ConvertToLineItemEntity(list);
        }

        public virtual async Task<IEnumerable<BaseOrderLineItemEntity>> ConvertToLineItemEntity(IEnumerable<OrderLineItem> orderLineItems)
        {
            return await orderLineItems.SelectAsync(async x => await ConvertToLineItemEntity(x));
        }

        public virtual Task<OrderLineItemPatchUpdateModel> MapperOrderLineItemPatchUpdateModel(OrderLineItem orderLineItemModel)
        {
            var mapper = OrderLineItemMapper();
            // No reverse map exists for this type, so the patch model cannot be mapped back with
            // this mapper.
            return Task.Run(() => { return mapper.Map<OrderLineItem, OrderLineItemPatchUpdateModel>(orderLineItemModel); });
        }

        public virtual async Task<IEnumerable<OrderLineItemPatchUpdateModel>> MapperOrderLineItemPatchUpdateModel(IEnumerable<OrderLineItem> orderLineItems)
        {
            return await orderLineItems.SelectAsync(async x => await MapperOrderLineItemPatchUpdateModel(x));
        }

        #region PRIVATE
        /// <summary>
        /// Cấu hình auto mapper: OrderLineItemEntity <-> OrderLineItemModel
        /// </summary>
        private IMapper OrderLineItemMapper()
        {
            // The configuration is rebuilt on each call and holds all three maps, so every public
            // method shares one setup.
            MapperConfiguration cfg = new MapperConfiguration(config =>
            {
                config.AllowNullCollections = true;
                config.AllowNullDestinationValues = true;
                config.CreateMap<BaseOrderLineItemEntity, OrderLineItem>(MemberList.None);
                config.CreateMap<OrderLineItem, BaseOrderLineItemEntity>(MemberList.None);
                // This map runs one way only, from the model to the patch update model.
                config.CreateMap<OrderLineItem, OrderLineItemPatchUpdateModel>(MemberList.None);
            });
            return cfg.CreateMapper();
        }
        #endregion // PRIVATE
    }
}
