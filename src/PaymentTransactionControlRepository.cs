/*
 * Stores payment transaction control records for one application at a time and reads them back
 * without change tracking. Saving runs as an upsert: each record is looked up through FindAsync,
 * then either its fields are copied onto the stored row or it is added with an Id derived from
 * OriginalPaymentId. All changes for a batch are written by one SaveChangesAsync call at the end.
 */
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.DB;
using GALREVAN.OrderService.Entities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.OrderService.Business
{
    public class PaymentTransactionControlRepository : IPaymentTransactionControlRepository
    {
        private const string CachePrefix = "TransactionControl-";
        private readonly OrderServiceDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public PaymentTransactionControlRepository(OrderServiceDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public virtual Task<OrderFormPaymentTransactionControlEntity> FindAsync(Guid applicationId, Guid id)
        {
            // Wraps the single Id in an array so both overloads share one query.
            return FindAsync(applicationId, new Guid[] { id });
        }

        public virtual async Task<OrderFormPaymentTransactionControlEntity> FindAsync(Guid applicationId, IEnumerable<Guid> ids)
        {
            // Because of AsNoTracking the returned entity is detached, which is why SaveAsync must
            // call Update on it. If no row matches, the result is null, and if several match, only
            // one comes back.
            return await _dataContext.OrderFormPaymentTransactionControl
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && ids.Contains(x.Id));
        }

        public virtual async Task<OrderFormPaymentTransactionControlEntity> SaveAsync(Guid applicationId, OrderFormPaymentTransactionControlEntity transaction)
        {
            // The batch overload returns its entities in input order, so FirstOrDefault yields the
            // one entity saved here.
            return (await this.SaveAsync(applicationId, new OrderFormPaymentTransactionControlEntity[] { transaction }))
                .FirstOrDefault();
        }

        public virtual async Task<IEnumerable<OrderFormPaymentTransactionControlEntity>> SaveAsync(Guid applicationId, IEnumerable<OrderFormPaymentTransactionControlEntity> transactions)
        {
            List<OrderFormPaymentTransactionControlEntity> updated = new();

            foreach (OrderFormPaymentTransactionControlEntity transaction in transactions)
            {
                OrderFormPaymentTransactionControlEntity? found = null;
                // Lookup uses the caller's Id and, when there is an OriginalPaymentId, the Id an
                // insert derives from it, so a later save reaches the update branch under either.
                found = await this.FindAsync(applicationId, string.IsNullOrEmpty(transaction.OriginalPaymentId) ? new Guid[] { transaction.Id } :
                    new Guid[] { transaction.Id, GuidUtils.GenerateGuidFromString(IPaymentTransactionControlRepository.PrefixGenerateId + transaction.OriginalPaymentId) });
                // The lookups query the database and nothing is saved until the loop ends, so two
                // items in one batch with the same OriginalPaymentId both take the insert branch.
                if (found != null)
                {
                    //update
                    found.OriginalPaymentId = transaction.OriginalPaymentId;
                    found.OriginalOrderId = transaction.OriginalOrderId;
                    found.OriginalAmount = transaction.OriginalAmount;
                    found.TransactionId = transaction.TransactionId;
                    found.OrderNumber = transaction.OrderNumber;
                    found.CustomerId = transaction.CustomerId;
                    found.CustomerName = transaction.CustomerName;
                    found.Description = transaction.Description;
                    found.Amount = transaction.Amount;
                    found.ErrorMessage = transaction.ErrorMessage;
                    found.SubmittedTime = transaction.SubmittedTime;
                    found.Status = transaction.Status;
                    found.PeriodId = transaction.PeriodId;
                    found.MetadataContentObjs = transaction.MetadataContentObjs;
                    // The stored Id is kept, so the caller's Id is never written on update.
                    found.ApplicationId = applicationId;

                    // Update attaches the detached entity and marks every property as modified.
                    _dataContext.OrderFormPaymentTransactionControl.Update(found);
                    updated.Add(found);
                }
                else
                {
                    //insert
                    found = transaction;
                    found.ApplicationId = applicationId;
                    // Any Id the caller set is replaced, so the same OriginalPaymentId always maps
                    // to the same row Id.
                    found.Id = GuidUtils.GenerateGuidFromString(IPaymentTransactionControlRepository.PrefixGenerateId + found.OriginalPaymentId);
                    _dataContext.OrderFormPaymentTransactionControl.Add(found);
                    updated.Add(found);
                }
            }

            // If any lookup throws, this line is never reached and the batch's changes are not
            // saved.
            await _dataContext.SaveChangesAsync();

            return updated;
        }
    }
}
