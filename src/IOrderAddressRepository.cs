/*
 * Storage access for order addresses, each call scoped by application id. Reads go by paged query,
 * by owning order, by id, or by id within an order; writes take an actor id and return the
 * affected entities.
 */
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities;

namespace GALREVAN.OrderService.Business
{
    public interface IOrderAddressRepository
    {
        Task<Pagination<BaseOrderAddressEntity>> GetAllAsync(Guid applicationId, OrderAddressQueryModel queryModel);

        Task<IEnumerable<BaseOrderAddressEntity>> GetByOrderAsync(Guid applicationId, Guid orderId);

        Task<BaseOrderAddressEntity> FindAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Needs both the address id and the order id.
        /// </summary>
        Task<BaseOrderAddressEntity> FindByOrderAsync(Guid applicationId, Guid id, Guid orderId);

        /// <summary>
        /// Even the single-entity save returns a collection.
        /// </summary>
        Task<IEnumerable<BaseOrderAddressEntity>> SaveAsync(Guid applicationId, BaseOrderAddressEntity address, Guid actorId);

        Task<IEnumerable<BaseOrderAddressEntity>> SaveAsync(Guid applicationId, IEnumerable<BaseOrderAddressEntity> addresses, Guid actorId);

        /// <summary>
        /// Patching goes through OrderAddressPatchUpdateModel, not the entity type.
        /// </summary>
        Task<IEnumerable<BaseOrderAddressEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderAddressPatchUpdateModel> addresses, Guid actorId);

        Task<IEnumerable<BaseOrderAddressEntity>> DeleteAsync(Guid applicationId, IEnumerable<Guid> ids, Guid actorId);
    }
}
