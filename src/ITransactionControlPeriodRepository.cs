/*
 * Declares the storage contract for transaction control period entities, scoped by application id.
 * It offers paged reads, single and batch saves, patch updates and batch deletes by id, and each
 * write also takes the acting user's id.
 */
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities;

namespace GALREVAN.OrderService.Business;

public interface ITransactionControlPeriodRepository
{
    Task<Pagination<TransactionControlPeriodEntity>> GetAllAsync(Guid applicationId, TransactionControlPeriodQueryModel queryModel);

    Task<TransactionControlPeriodEntity> FindAsync(Guid applicationId, Guid id);

    Task<TransactionControlPeriodEntity> SaveAsync(Guid applicationId, TransactionControlPeriodEntity period, Guid actorId);

    Task<IEnumerable<TransactionControlPeriodEntity>> SaveAsync(Guid applicationId, IEnumerable<TransactionControlPeriodEntity> periods, Guid actorId);

    Task<IEnumerable<TransactionControlPeriodEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<TransactionControlPeriodPatchRequestModel> periods, Guid actorId);

    Task<IEnumerable<TransactionControlPeriodEntity>> DeleteAsync(Guid applicationId, IEnumerable<Guid> ids, Guid actorId);

    /// <summary>
    /// Message key string, declared as an interface constant so callers can use it without an
    /// instance.
    /// </summary>
    public const string Message_TransactionControlPeriodNotFound = "TransactionControlPeriodNotFound";
}
