/*
 * Stores payment transaction control records through Entity Framework, scoped by application id,
 * with a per-record cache in front of lookups by id. FindAsync reads through the cache. The period
 * query and the transaction-id query read the database directly. SaveAsync looks each record up by
 * its own id and then by an id derived from its payment or transaction id, and then updates the
 * match or inserts a new row. DeleteAsync removes rows. Both SaveAsync and DeleteAsync drop the
 * affected cache entries through InvalidCache.
 */
namespace GALREVAN.OrderService.Business
{
    using Microsoft.EntityFrameworkCore;
    using GALREVAN.Framework.Cache;
    using GALREVAN.Framework.Common;
    using GALREVAN.OrderService.DB;
    using GALREVAN.OrderService.Entities;

    public class EfPaymentTransactionControlRepository : IPaymentTransactionControlRepository
    {
        /// <summary>
        /// BuildCacheKey is the only reader of this prefix.
        /// </summary>
        private const string CachePrefix = "TransactionControl-";
        private readonly OrderServiceDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public EfPaymentTransactionControlRepository(OrderServiceDbContext dataContext,
            ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        /// <summary>
        /// Reads the database directly, not the cache, and returns an empty list when the
        /// application has no rows for the period.
        /// </summary>
        public virtual async Task<IEnumerable<OrderFormPaymentTransactionControlEntity>> GetAllByPeriodAsync(
            Guid applicationId, Guid periodId)
        {
            return await _dataContext.OrderFormPaymentTransactionControl.AsNoTracking()
                .Where(x => x.ApplicationId == applicationId && x.PeriodId == periodId)
                .ToListAsync();
        }

        /// <summary>
        /// Delegates to the list overload with one id, so it uses the same cache entry and returns
        /// the single element that lookup produced.
        /// </summary>
        public virtual async Task<OrderFormPaymentTransactionControlEntity> FindAsync(Guid applicationId, Guid id)
        {
            var transactions = await FindAsync(applicationId, new[] { id });
            return transactions?.FirstOrDefault();
        }

        /// <summary>
        /// Ids are looked up one at a time, each through its own cache entry. The result follows
        /// the order of ids and has one element per id, duplicates included. When the cache runs
        /// the query and no row matches, FirstOrDefaultAsync gives null, and that null is added to
        /// the list.
        /// </summary>
        public virtual async Task<IEnumerable<OrderFormPaymentTransactionControlEntity>> FindAsync(
            Guid applicationId, IEnumerable<Guid> ids)
        {
            List<OrderFormPaymentTransactionControlEntity> result = new();

            foreach (var id in ids)
            {
                // The cache key holds the application id and the record id, so each application
                // has its own cache entry for an id.
                var cacheKey = BuildCacheKey(applicationId, id);
                var transaction = await _cacheService.GetOrCreate(cacheKey, async () =>
                    await _dataContext.OrderFormPaymentTransactionControl.AsNoTracking().FirstOrDefaultAsync(x =>
                        x.ApplicationId == applicationId && x.Id == id));
                result.Add(transaction);
            }

            return result;
        }

        /// <summary>
        /// Uncached lookup that returns the first row of this application with this exact
        /// transaction id, or null.
        /// </summary>
        public virtual async Task<OrderFormPaymentTransactionControlEntity> FindByTransactionIdAsync(
            Guid applicationId, string transactionId)
        {
            return await _dataContext.OrderFormPaymentTransactionControl.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.TransactionId == transactionId);
        }

        /// <summary>
        /// Wraps the batch overload, so a single record goes through the same lookup, update or
        /// insert, and save.
        /// </summary>
        public virtual async Task<OrderFormPaymentTransactionControlEntity> SaveAsync(
            Guid applicationId, OrderFormPaymentTransactionControlEntity transaction)
        {
            var result = await SaveAsync(applicationId, new[] { transaction });
            return result?.FirstOrDefault();
        }

        /// <summary>
        /// Each record is either merged into an existing row or inserted. The returned list keeps
        /// input order and holds the found entity for an update or the caller's own object for an
        /// insert. Nothing is written until the one SaveChangesAsync after the loop.
        /// </summary>
        public virtual async Task<IEnumerable<OrderFormPaymentTransactionControlEntity>> SaveAsync(
            Guid applicationId, IEnumerable<OrderFormPaymentTransactionControlEntity> transactions)
        {
            var updated = new List<OrderFormPaymentTransactionControlEntity>();

            foreach (var transaction in transactions)
            {
                OrderFormPaymentTransactionControlEntity find = null;

                // This lookup can come from the cache. The entity it returns is untracked, which
                // is why Update is called explicitly below. A record stored before under its
                // derived id is found by that id too, whatever id the caller's object carries.
                var derivedId = !string.IsNullOrEmpty(transaction.OriginalPaymentId) ?
                    GuidUtils.GenerateGuidFromString(IPaymentTransactionControlRepository.PrefixGenerateId + transaction.OriginalPaymentId) :
                    GuidUtils.GenerateGuidFromString(IPaymentTransactionControlRepository.PrefixGenerateId + transaction.TransactionId);
                // The record's own id is tried first, and the derived id only when that finds
                // nothing. The derived id hashes the prefix plus OriginalPaymentId, or plus
                // TransactionId when OriginalPaymentId is null or empty. For example,
                // OriginalPaymentId "P1" gives "transaction-control-P1". If both are null, the
                // input is the prefix alone.
                find = await FindAsync(applicationId, transaction.Id) ?? await FindAsync(applicationId, derivedId);

                if (find != null)
                {
                    // Every field below is overwritten with the caller's value, nulls included, so
                    // a partly filled object clears fields on the stored row. The row keeps its
                    // own Id, and ApplicationId always comes from the parameter.
                    find.OriginalPaymentId = transaction.OriginalPaymentId;
                    find.OriginalOrderId = transaction.OriginalOrderId;
                    find.OriginalAmount = transaction.OriginalAmount;

                    find.TransactionId = transaction.TransactionId;
                    find.OrderNumber = transaction.OrderNumber;
                    find.CustomerId = transaction.CustomerId;
                    find.CustomerName = transaction.CustomerName;
                    find.Description = transaction.Description;
                    find.Amount = transaction.Amount;
                    find.ErrorMessage = transaction.ErrorMessage;
                    find.SubmittedTime = transaction.SubmittedTime;
                    find.Status = transaction.Status;
                    find.PeriodId = transaction.PeriodId;
                    find.MetadataContentObjs = transaction.MetadataContentObjs;
                    find.ApplicationId = applicationId;
                    // The cache entry for this id is dropped, so later reads see the update.
                    _dataContext.OrderFormPaymentTransactionControl.Update(find);
                    InvalidCache(applicationId, find.Id);
                    updated.Add(find);
                }
                else
                {
                    // On insert the caller's object itself is tracked and returned, and its
                    // ApplicationId and Id are overwritten, so the caller sees those changes.
                    find = transaction;
                    find.ApplicationId = applicationId;
                    // Gen Guid
                    find.Id = derivedId;
                    // A null cached by the lookup above is dropped, so the next save finds the row.
                    InvalidCache(applicationId, find.Id);
                    _dataContext.OrderFormPaymentTransactionControl.Add(find);
                    updated.Add(find);
                }
            }
            await _dataContext.SaveChangesAsync();
            return updated;
        }

        /// <summary>
        /// Only rows of this application are removed. Ids that belong to another application or to
        /// no row are skipped, and the removed entities are returned. Cache entries are dropped
        /// only after SaveChangesAsync returns, so if the save throws they stay as they were.
        /// </summary>
        public virtual async Task<IEnumerable<OrderFormPaymentTransactionControlEntity>> DeleteAsync(
            Guid applicationId, IEnumerable<Guid> ids, Guid actorId)
        {
            var entities = await _dataContext.OrderFormPaymentTransactionControl
                .Where(x => x.ApplicationId == applicationId && ids.Contains(x.Id))
                .ToListAsync();

            _dataContext.OrderFormPaymentTransactionControl.RemoveRange(entities);

            await _dataContext.SaveChangesAsync();

            foreach (var entity in entities)
            {
                InvalidCache(applicationId, entity.Id);
            }

            return entities;
        }

        /// <summary>
        /// Removes one cache entry. The key must be built the same way as in FindAsync, or the
        /// removal misses.
        /// </summary>
        protected void InvalidCache(Guid applicationId, Guid id)
        {
            var key = BuildCacheKey(applicationId, id);
            _cacheService.Remove(key);
        }

        protected string BuildCacheKey(Guid applicationId, Guid id)
        {
            // The prefix already ends with a dash, so the key contains a double dash, for example
            // "TransactionControl--" followed by the application id and the id. Any code that
            // builds these keys elsewhere must use the same format.
            return $"{CachePrefix}-{applicationId}-{id}";
        }
    }
}
