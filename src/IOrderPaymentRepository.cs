/*
 * Declares the storage contract for order-form payment entities, with every method taking an
 * application id as its first argument. Reads return either a paged Pagination result or a plain
 * sequence of entities. Every write (save, patch, delete) also takes the acting user's id and
 * returns the affected entities.
 */
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities;

namespace GALREVAN.OrderService.Business;

public interface IOrderPaymentRepository
{
    Task<Pagination<BaseOrderFormPaymentEntity>> GetAllAsync(Guid applicationId, OrderPaymentQueryModel queryModel);

    Task<IEnumerable<BaseOrderFormPaymentEntity>> ListAllAsync(Guid applicationId, OrderPaymentQueryModel queryModel);

    Task<IEnumerable<BaseOrderFormPaymentEntity>> GetByOrderAsync(Guid applicationId, OrderId orderId);

    Task<IEnumerable<BaseOrderFormPaymentEntity>> GetByOrderFormAsync(Guid applicationId, OrderFormId orderFormId);

    /// <summary>
    /// Overload that takes the order form id as a raw Guid instead of the OrderFormId type.
    /// </summary>
    Task<IEnumerable<BaseOrderFormPaymentEntity>> GetByOrderFormAsync(Guid applicationId, Guid orderFormId);

    Task<BaseOrderFormPaymentEntity> FindAsync(Guid applicationId, Guid id);

    Task<BaseOrderFormPaymentEntity> SaveAsync(Guid applicationId, BaseOrderFormPaymentEntity orderPayment, Guid actorId);

    Task<IEnumerable<BaseOrderFormPaymentEntity>> SaveAsync(Guid applicationId, IEnumerable<BaseOrderFormPaymentEntity> orderPayments, Guid actorId);

    /// <summary>
    /// Collection save that also receives the OrderId the payments are grouped under.
    /// </summary>
    Task<IEnumerable<BaseOrderFormPaymentEntity>> SaveAsync(Guid applicationId, OrderId orderId, IEnumerable<BaseOrderFormPaymentEntity> orderPayments, Guid actorId);

    Task<IEnumerable<BaseOrderFormPaymentEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderPaymentPatchUpdateModel> orderPayments, Guid actorId);

    /// <summary>
    /// Same patch call with an added createIfNewer flag, which the shorter overload does not take.
    /// </summary>
    Task<IEnumerable<BaseOrderFormPaymentEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderPaymentPatchUpdateModel> orderPayments, bool createIfNewer, Guid actorId);

    Task<IEnumerable<BaseOrderFormPaymentEntity>> DeleteAsync(Guid applicationId, IEnumerable<Guid> ids, Guid actorId);
}
