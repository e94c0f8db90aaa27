/*
 * Declares asynchronous conversions between stored order entities and OrderGroup objects, plus
 * conversions from groups to CartModel and from cart patch requests to OrderLineItem. Each
 * conversion comes in single-item and sequence overloads, and the entity-to-group mapping also has
 * a paginated one.
 */
using LinqKit;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities;
using GALREVAN.OrderService.DB;
using GALREVAN.OrderService.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.OrderService.Business
{
    public interface IOrderGroupFactory
    {
        Task<OrderGroup> MapperOrder(BaseOrderEntity order);

        Task<OrderGroup> MapperOrder(BaseOrderEntity order, bool getFormsDetail, bool getAddressesDetail);

        Task<IEnumerable<OrderGroup>> MapperOrder(IEnumerable<BaseOrderEntity> orders);

        /// <summary>
        /// Takes and returns a Pagination, so callers keep paging information alongside the mapped
        /// groups.
        /// </summary>
        Task<Pagination<OrderGroup>> MapperOrder(Pagination<BaseOrderEntity> orders);

        /// <summary>
        /// Runs the opposite way to MapperOrder, turning a group back into an entity.
        /// </summary>
        Task<BaseOrderEntity> ConvertToOrderEntity(OrderGroup orderGroup);

        Task<IEnumerable<BaseOrderEntity>> MapperOrderEntity(IEnumerable<OrderGroup> orderGroups);

        Task<CartModel> MapperOrderToCartModel(OrderGroup order);

        Task<IEnumerable<CartModel>> MapperOrderToCartModel(IEnumerable<OrderGroup> orders);

        Task<OrderLineItem> MapperLineItemPatchToLineItemEntity(LineItemCartPatchRequestModel model);

        Task<IEnumerable<OrderLineItem>> MapperLineItemPatchToLineItemEntity(IEnumerable<LineItemCartPatchRequestModel> models);
    }
}
