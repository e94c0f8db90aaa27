/*
 * Storage access for order groups, each call scoped by application id. Queries return full lists,
 * paged entities, or paged ids only. Single lookups go by id, order number, or id with customer
 * id. Detail reads return an OrderGroupEntity bundling forms, addresses, line items and payments.
 */
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Business.Models;
using GALREVAN.OrderService.Entities;
using System.Threading.Tasks;

namespace GALREVAN.OrderService.Business
{
    public interface IOrderGroupRepository
    {
        Task<IEnumerable<BaseOrderEntity>> ListAllAsync(Guid applicationId, BaseOrderQueryModel queryModel);

        /// <summary>
        /// Pages only the order ids, not the entities.
        /// </summary>
        Task<Pagination<Guid>> GetAllOrderIdsAsync(Guid applicationId, BaseOrderQueryModel queryModel);

        Task<Pagination<BaseOrderEntity>> GetAllAsync(Guid applicationId, BaseOrderQueryModel queryModel);

        Task<BaseOrderEntity> SaveAsync(Guid applicationId, BaseOrderEntity order, Guid actorId);

        Task<OrderGroupEntity> FindOrderGroupDetailAsync(Guid applicationId, Guid orderId);

        /// <summary>
        /// Adds an isGetAllDetail flag; the overload above takes none.
        /// </summary>
        Task<OrderGroupEntity> FindOrderGroupDetailAsync(Guid applicationId, Guid orderId, bool isGetAllDetail);

        Task<BaseOrderEntity> FindAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Lookup by order number string instead of id.
        /// </summary>
        Task<BaseOrderEntity> FindAsync(Guid applicationId, string orderNumber);

        Task<BaseOrderEntity> FindByUserAsync(Guid applicationId, Guid id, string customerId);

        /// <summary>
        /// Returns only a nullable id, so a caller must handle null when no cart is found.
        /// </summary>
        Task<Guid?> FindCartIdByUserAsync(Guid applicationId, string cartType, string customerId);

        /// <summary>
        /// Patches go through OrderPatchRequestModel, singly or in a batch.
        /// </summary>
        Task<BaseOrderEntity> PatchUpdateAsync(Guid applicationId, OrderPatchRequestModel order, Guid actorId);

        Task<IEnumerable<BaseOrderEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderPatchRequestModel> orders, Guid actorId);

        /// <summary>
        /// Deletes one group by id and returns the entity.
        /// </summary>
        Task<BaseOrderEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId);
    }
}
