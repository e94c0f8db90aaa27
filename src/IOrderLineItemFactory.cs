/*
 * Maps line items between the BaseOrderLineItemEntity stored form and the OrderLineItem model, and
 * from the model to OrderLineItemPatchUpdateModel. All are asynchronous, with single, collection
 * and paged overloads.
 */
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Business.Models;
using GALREVAN.OrderService.Entities;

namespace GALREVAN.OrderService.Business
{
    public interface IOrderLineItemFactory
    {
        Task<OrderLineItem> MapperOrderLineItem(BaseOrderLineItemEntity orderLineItem);

        Task<IEnumerable<OrderLineItem>> MapperOrderLineItem(IEnumerable<BaseOrderLineItemEntity> orderLineItems);

        /// <summary>
        /// Maps a whole page, keeping the Pagination wrapper.
        /// </summary>
        Task<Pagination<OrderLineItem>> MapperOrderLineItem(Pagination<BaseOrderLineItemEntity> orderLineItemPage);

        Task<BaseOrderLineItemEntity> ConvertToLineItemEntity(OrderLineItem orderLineItemModel);

        /// <summary>
        /// Takes the order id and form id alongside the items; the plain collection overload below
        /// does not.
        /// </summary>
        Task<IEnumerable<BaseOrderLineItemEntity>> ConvertToLineItemEntity(Guid orderId, Guid orderFormId, IEnumerable<OrderLineItem> orderLineItems);

        Task<IEnumerable<BaseOrderLineItemEntity>> ConvertToLineItemEntity(IEnumerable<OrderLineItem> orderLineItems);

        /// <summary>
        /// Builds patch models from full line item models.
        /// </summary>
        Task<OrderLineItemPatchUpdateModel> MapperOrderLineItemPatchUpdateModel(OrderLineItem orderLineItemModel);

        Task<IEnumerable<OrderLineItemPatchUpdateModel>> MapperOrderLineItemPatchUpdateModel(IEnumerable<OrderLineItem> orderLineItems);
    }
}
