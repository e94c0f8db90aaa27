/*
 * Storage access for order forms, each call scoped by application id. Forms can be read by owning
 * order, by id, by id within an order, by name or type within an order, or by paged query; writes
 * take an actor id.
 */
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Business.Models;
using GALREVAN.OrderService.Entities;

namespace GALREVAN.OrderService.Business
{
    public interface IOrderFormRepository
    {
        Task<IEnumerable<BaseOrderFormEntity>> GetByOrderAsync(Guid applicationId, Guid orderId);

        Task<BaseOrderFormEntity> FindAsync(Guid applicationId, Guid orderFormId);

        /// <summary>
        /// Takes an order type string alongside the order id.
        /// </summary>
        Task<BaseOrderFormEntity> FindAsync(Guid applicationId, Guid orderId, string orderType);

        Task<BaseOrderFormEntity> FindByOrderAsync(Guid applicationId, Guid orderId, Guid orderFormId);

        /// <summary>
        /// Lookup by form name within an order.
        /// </summary>
        Task<BaseOrderFormEntity> FindByNameAsync(Guid applicationId, Guid orderId, string orderFormName);

        /// <summary>
        /// Lookup by form type within an order.
        /// </summary>
        Task<BaseOrderFormEntity> FindByTypeAsync(Guid applicationId, Guid orderId, string orderFormType);

        Task<Pagination<BaseOrderFormEntity>> GetAllAsync(Guid applicationId, OrderFormQueryModel queryModel);

        /// <summary>
        /// Unlike the address and line item repositories, the single save returns one entity.
        /// </summary>
        Task<BaseOrderFormEntity> SaveAsync(Guid applicationId, BaseOrderFormEntity orderForm, Guid actorId);

        Task<IEnumerable<BaseOrderFormEntity>> SaveAsync(Guid applicationId, IEnumerable<BaseOrderFormEntity> orderForms, Guid actorId);

        /// <summary>
        /// Patches go through OrderFormPatchUpdateModel.
        /// </summary>
        Task<IEnumerable<BaseOrderFormEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderFormPatchUpdateModel> orderForms, Guid actorId);

        Task<IEnumerable<BaseOrderFormEntity>> DeleteAsync(Guid applicationId, IEnumerable<Guid> ids, Guid actorId);
    }
}
