/*
 * Reads and writes payment transaction control rows with hand-written SQL run through Dapper on
 * the connection owned by the EF DbContext, overriding four members of the EF-based repository it
 * extends. Reads by period and by transaction id go straight to the database, while lookups by id
 * go through the cache service one id at a time. Saving looks each record up, runs an UPDATE or an
 * INSERT per record, and invalidates that record's cache entry afterwards so a later lookup by id
 * reloads it. The connection is opened when needed and is not closed here.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.OrderService.DB;
using GALREVAN.OrderService.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace GALREVAN.OrderService.Business
{
    public class DapperPaymentTransactionControlRepository : EfPaymentTransactionControlRepository, IPaymentTransactionControlRepository
    {
        private const string CachePrefix = "TransactionControl-";
        /// <summary>
        /// The same context and cache passed to the base constructor, kept for these overrides;
        /// because the connection comes from this context, the Dapper queries share it with EF.
        /// </summary>
        private readonly OrderServiceDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public DapperPaymentTransactionControlRepository(
            OrderServiceDbContext dataContext,
            ICacheService cacheService
            ) : base(dataContext, cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        /// <summary>
        /// Returns every row for the application and period straight from the database, with no
        /// cache; a pair with no rows gives an empty sequence. QueryMultipleAsync runs a single
        /// statement here, so only the first result grid is read.
        /// </summary>
        public override async Task<IEnumerable<OrderFormPaymentTransactionControlEntity>> GetAllByPeriodAsync(Guid applicationId, Guid periodId)
        {
            var db = _dataContext.Database.GetDbConnection();

            var sql = " SELECT * FROM OrderFormPaymentTransactionControl WHERE ApplicationId=@applicationId AND PeriodId=@periodId; ";

            db.OpenConnectionIfNeeded();
            var result = await db.QueryMultipleAsync(sql, new Dictionary<string, object>
                    {
                        ["@applicationId"] = applicationId,
                        ["@periodId"] = periodId,
                    }, commandType: CommandType.Text);
            return await result.ReadAsync<OrderFormPaymentTransactionControlEntity>();
        }

        /// <summary>
        /// Looks each id up through the cache and queries the database only on a miss, returning
        /// items in the order of the ids. Duplicate ids give duplicate entries, and an empty id
        /// list gives an empty result.
        /// </summary>
        public override async Task<IEnumerable<OrderFormPaymentTransactionControlEntity>> FindAsync(Guid applicationId, IEnumerable<Guid> ids)
        {
            var result = new List<OrderFormPaymentTransactionControlEntity>();
            foreach (var id in ids)
            {
                var cacheKey = BuildCacheKey(applicationId, id);
                var item = await _cacheService.GetOrCreate(cacheKey, async () =>
                {
                    var db = _dataContext.Database.GetDbConnection();
                    var sql = " SELECT * FROM OrderFormPaymentTransactionControl WHERE ApplicationId=@applicationId AND Id=@id; ";
                    db.OpenConnectionIfNeeded();
                    var result = await db.QueryMultipleAsync(sql, new Dictionary<string, object>
                    {
                        ["@applicationId"] = applicationId,
                        ["@id"] = id,
                    }, commandType: CommandType.Text);
                    // ReadFirstOrDefaultAsync gives null when no row matches and the first row
                    // when several do, so the cache factory can return null for an unknown id.
                    return await result.ReadFirstOrDefaultAsync<OrderFormPaymentTransactionControlEntity>();
                });

                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Uncached lookup by the transaction id string; returns the first matching row, or null
        /// when none matches, for example a transaction id never saved under this application.
        /// </summary>
        public override async Task<OrderFormPaymentTransactionControlEntity> FindByTransactionIdAsync(Guid applicationId, string transactionId)
        {
            var db = _dataContext.Database.GetDbConnection();

            var sql = " SELECT * FROM OrderFormPaymentTransactionControl WHERE ApplicationId=@applicationId AND TransactionId=@transactionId; ";

            db.OpenConnectionIfNeeded();
            var result = await db.QueryMultipleAsync(sql, new Dictionary<string, object>
                    {
                        ["@applicationId"] = applicationId,
                        ["@transactionId"] = transactionId,
                    }, commandType: CommandType.Text);
            return await result.ReadFirstOrDefaultAsync<OrderFormPaymentTransactionControlEntity>();
        }

        /// <summary>
        /// Writes each record in turn and returns only those whose statement reported exactly one
        /// affected row. Each statement runs on its own, so an exception on one ends the loop with
        /// earlier records already written. Updated records come back as the looked-up instance,
        /// inserted ones as the caller's own object.
        /// </summary>
        public override async Task<IEnumerable<OrderFormPaymentTransactionControlEntity>> SaveAsync(Guid applicationId, IEnumerable<OrderFormPaymentTransactionControlEntity> transactions)
        {
            var updated = new List<OrderFormPaymentTransactionControlEntity>();
            var connection = _dataContext.Database.GetDbConnection();
            connection.OpenConnectionIfNeeded();
            var sql = string.Empty;
            var parameters = new Dictionary<string, object>();
            foreach (var transaction in transactions)
            {
                // The existence check goes through the cached FindAsync, so a stale cache entry
                // decides whether this becomes an UPDATE or an INSERT. The id is built from the
                // prefix plus OriginalPaymentId, or plus TransactionId when OriginalPaymentId is
                // empty, so saving the same payment twice gives the same id, and a record stored
                // under it is found whatever id the caller's object carries. A null TransactionId
                // here still produces an id from the prefix alone.
                var derivedId = !string.IsNullOrEmpty(transaction.OriginalPaymentId)
                                ? GuidUtils.GenerateGuidFromString(IPaymentTransactionControlRepository.PrefixGenerateId + transaction.OriginalPaymentId)
                                : GuidUtils.GenerateGuidFromString(IPaymentTransactionControlRepository.PrefixGenerateId + transaction.TransactionId);
                // The derived id is tried only when nothing is found under the caller's id, so a
                // record found under the caller's id is used even if the derived id also exists.
                var exist = await FindAsync(applicationId, transaction.Id) ?? await FindAsync(applicationId, derivedId);
                parameters = new Dictionary<string, object>()
                {
                    ["@applicationId"] = applicationId,
                    ["@originalPaymentId"] = transaction.OriginalPaymentId,
                    ["@originalOrderId"] = transaction.OriginalOrderId,
                    ["@originalAmount"] = transaction.OriginalAmount,
                    ["@transactionId"] = transaction.TransactionId,
                    ["@orderNumber"] = transaction.OrderNumber,
                    ["@customerId"] = transaction.CustomerId,
                    ["@customerName"] = transaction.CustomerName,
                    ["@description"] = transaction.Description,
                    ["@amount"] = transaction.Amount,
                    ["@errorMessage"] = transaction.ErrorMessage,
                    ["@submittedTime"] = transaction.SubmittedTime,
                    ["@status"] = transaction.Status,
                    ["@periodId"] = transaction.PeriodId,
                    ["@metadataContent"] = transaction.MetadataContent,
                };

                if (exist is not null)
                {
                    // The UPDATE targets the found row's id, which differs from transaction.Id
                    // when the record was found only under the derived id.
                    parameters["@id"] = exist.Id;
                    sql = " UPDATE OrderFormPaymentTransactionControl SET ";
                    sql += "ApplicationId=@applicationId,";
                    sql += "OriginalPaymentId=@originalPaymentId,";
                    sql += "OriginalOrderId=@originalOrderId,";
                    sql += "OriginalAmount=@originalAmount,";
                    sql += "TransactionId=@transactionId,";
                    sql += "OrderNumber=@orderNumber,";
                    sql += "CustomerId=@customerId,";
                    sql += "CustomerName=@customerName,";
                    sql += "Description=@description,";
                    sql += "Amount=@Amount,";
                    sql += "ErrorMessage=@errorMessage,";
                    sql += "SubmittedTime=@submittedTime,";
                    sql += "Status=@status,";
                    sql += "PeriodId=@periodId,";
                    sql += "MetadataContent=@metadataContent";
                    sql += " WHERE Id=@id ";

                    // The cached instance is changed in place to match what was written. Its cache
                    // entry is invalidated further down once the statement has run, whatever its
                    // outcome.
                    exist.OriginalPaymentId = transaction.OriginalPaymentId;
                    exist.OriginalOrderId = transaction.OriginalOrderId;
                    exist.OriginalAmount = transaction.OriginalAmount;
                    exist.TransactionId = transaction.TransactionId;
                    exist.OrderNumber = transaction.OrderNumber;
                    exist.CustomerId = transaction.CustomerId;
                    exist.CustomerName = transaction.CustomerName;
                    exist.Description = transaction.Description;
                    exist.Amount = transaction.Amount;
                    exist.ErrorMessage = transaction.ErrorMessage;
                    exist.SubmittedTime = transaction.SubmittedTime;
                    exist.Status = transaction.Status;
                    exist.PeriodId = transaction.PeriodId;
                    exist.MetadataContentObjs = transaction.MetadataContentObjs;
                    exist.ApplicationId = applicationId;
                }
                else
                {
                    // The caller's object itself is inserted and changed in place: its
                    // ApplicationId is overwritten and its Id replaced with the derived id,
                    // whatever Id it came with.
                    exist = transaction;
                    exist.ApplicationId = applicationId;
                    exist.Id = derivedId;
                    parameters["@id"] = exist.Id;

                    sql = " INSERT INTO OrderFormPaymentTransactionControl (ApplicationId, Id, OriginalPaymentId, OriginalOrderId, OriginalAmount, TransactionId, OrderNumber, CustomerId, CustomerName, Description, Amount, ErrorMessage, SubmittedTime, Status, PeriodId, MetadataContent) VALUES(@applicationId, @id, @originalPaymentId, @originalOrderId, @originalAmount, @transactionId, @orderNumber, @customerId, @customerName, @description, @amount, @errorMessage, @submittedTime, @status, @periodId, @metadataContent)";
                }

                // Any row count other than 1 drops the record from the result silently. The cache
                // entry is dropped either way, so a changed cached instance is never served.
                try
                {
                    // For example, an UPDATE whose row was deleted after it was cached affects 0
                    // rows, so that record is left out of the returned list.
                    if(await connection.ExecuteAsync(sql, parameters, commandType: CommandType.Text) == 1)
                    {
                        updated.Add(exist);
                    }
                }
                finally
                {
                    InvalidCache(applicationId, exist.Id);
                }
            }

            return updated;
        }
    }
}
