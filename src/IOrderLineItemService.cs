/*
 * Line item operations expressed on the ILineItem interface rather than stored entities, scoped by
 * application id. Reads go by id, id list, paged query, or order, plus a count per item id within
 * an order type. Writes take a Guid actor id rather than a RequestUser.
 */
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Business.Models;
using GALREVAN.OrderService.Entities.Interfaces;

namespace GALREVAN.OrderService.Business
{
    public interface IOrderLineItemService
    {
        Task<ILineItem> FindAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Takes a concrete List of ids rather than an IEnumerable.
        /// </summary>
        Task<IEnumerable<ILineItem>> GetAllByIdsAsync(Guid applicationId, List<Guid> ids);

        Task<Pagination<ILineItem>> GetAllAsync(Guid applicationId, OrderLineItemQueryModel queryModel);

        Task<IEnumerable<ILineItem>> GetByOrderAsync(Guid applicationId, Guid orderId);

        /// <summary>
        /// Counts are grouped by item id for the given order type, returned as
        /// LineItemCountByItemIdModel.
        /// </summary>
        Task<IEnumerable<LineItemCountByItemIdModel>> CountByItemIdAsync(Guid applicationId, string orderType, List<string> itemIds);

        /// <summary>
        /// Single save returns one ILineItem, unlike the repository's single save.
        /// </summary>
        Task<ILineItem> SaveAsync(Guid applicationId, ILineItem lineItem, Guid actorId);

        Task<IEnumerable<ILineItem>> SaveAsync(Guid applicationId, IEnumerable<ILineItem> lineItems, Guid actorId);

        /// <summary>
        /// Patches take OrderLineItemPatchUpdateModel, singly or as a batch.
        /// </summary>
        Task<ILineItem> PatchUpdateAsync(Guid applicationId, OrderLineItemPatchUpdateModel lineItem, Guid actorId);

        Task<IEnumerable<ILineItem>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderLineItemPatchUpdateModel> lineItems, Guid actorId);

        Task<IEnumerable<ILineItem>> DeleteAsync(Guid applicationId, IEnumerable<Guid> ids, Guid actorId);
    }
}
