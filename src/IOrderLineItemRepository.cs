using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Business.Models;
using GALREVAN.OrderService.Entities;

namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Storage access for line item entities, scoped by application id. Reads go by query (a full
    /// list or a page), by form, by order, by id, or by one item within an order and form. Writes
    /// take an actor id and return the affected entities.
    /// </summary>
    public interface IOrderLineItemRepository
    {
        /// <summary>
        /// Returns every match unpaged; GetAllAsync below pages the same query model.
        /// </summary>
        Task<IEnumerable<BaseOrderLineItemEntity>> ListAllAsync(Guid applicationId, OrderLineItemQueryModel queryModel);

        Task<Pagination<BaseOrderLineItemEntity>> GetAllAsync(Guid applicationId, OrderLineItemQueryModel queryModel);

        Task<IEnumerable<BaseOrderLineItemEntity>> GetByOrderFormAsync(Guid applicationId, Guid orderFormId);

        Task<IEnumerable<BaseOrderLineItemEntity>> GetByOrderAsync(Guid applicationId, Guid orderId);

        /// <summary>
        /// Finds one line item within an order and form by string item id; the next overload uses
        /// the Guid line item id.
        /// </summary>
        Task<BaseOrderLineItemEntity> GetByOrderAndOrderFormAsync(Guid applicationId, Guid orderId, Guid orderFormId, string itemId);

        Task<BaseOrderLineItemEntity> GetByOrderAndOrderFormAsync(Guid applicationId, Guid orderId, Guid orderFormId, Guid lineItemId);

        Task<BaseOrderLineItemEntity> FindAsync(Guid applicationId, Guid id);

        Task<BaseOrderLineItemEntity> FindByOrderAsync(Guid applicationId, Guid id, Guid orderId);

        /// <summary>
        /// Even the single-entity save returns a collection.
        /// </summary>
        Task<IEnumerable<BaseOrderLineItemEntity>> SaveAsync(Guid applicationId, BaseOrderLineItemEntity lineItem, Guid actorId);

        Task<IEnumerable<BaseOrderLineItemEntity>> SaveAsync(Guid applicationId, IEnumerable<BaseOrderLineItemEntity> lineItems, Guid actorId);

        Task<IEnumerable<BaseOrderLineItemEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderLineItemPatchUpdateModel> lineItems, Guid actorId);

        /// <summary>
        /// Deletes by a list of ids and returns the affected entities.
        /// </summary>
        Task<IEnumerable<BaseOrderLineItemEntity>> DeleteAsync(Guid applicationId, IEnumerable<Guid> ids, Guid actorId);
    }
}
