/*
 * Stores and reads transaction control periods through an Entity Framework context, always scoped
 * by application id, and keeps a per-period cache in step with writes. Single reads go through
 * FindAsync, which fills the cache from an untracked query. GetAllAsync builds a filtered, sorted
 * and paged query straight against the database. The save, patch and delete methods stage every
 * change on the shared context and drop the matching cache entry for each period. Each of them
 * then writes everything with one SaveChangesAsync call at the end.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Entities;
using GALREVAN.OrderService.DB;
using GALREVAN.OrderService.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.OrderService.Business
{
    public class EfTransactionControlPeriodRepository : ITransactionControlPeriodRepository
    {
        /// <summary>
        /// Leading part of every key built by BuildCacheKey.
        /// </summary>
        private const string CachePrefix = "TransactionControlPeriod-";

        /// <summary>
        /// One context is shared by all methods, so entities added or updated inside a loop stay
        /// pending until the SaveChangesAsync call that ends each write method.
        /// </summary>
        private readonly OrderServiceDbContext _dataContext;
        private readonly IPaymentTransactionControlRepository _paymentTransactionControlRepository;
        /// <summary>
        /// Holds periods by application and id; each write method removes the affected entry so
        /// that a later FindAsync goes back to the database.
        /// </summary>
        private readonly ICacheService _cacheService;

        public EfTransactionControlPeriodRepository(
            OrderServiceDbContext dataContext,
            IPaymentTransactionControlRepository paymentTransactionControlRepository,
            ICacheService cacheService)
        {
            _dataContext = dataContext;
            _paymentTransactionControlRepository = paymentTransactionControlRepository;
            _cacheService = cacheService;
        }

        public virtual async Task<Pagination<TransactionControlPeriodEntity>> GetAllAsync(Guid applicationId, TransactionControlPeriodQueryModel queryModel)
        {
            // Missing paging values are filled in on the caller's query model itself, defaulting
            // to page 1 of 20 rows, so the later .Value reads cannot fail.
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20;
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;

            var query = _dataContext.TransactionControlPeriods
                .Where(x => x.ApplicationId == applicationId);

            // Terms in the list are joined with OR, each matching Name or MetadataContent; for
            // 'fee' and 'tax' a row passes if either field contains either word.
            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                var textSearchPredicate = PredicateBuilder.New<TransactionControlPeriodEntity>();

                foreach (var textSearch in queryModel.ListTextSearch)
                {
                    textSearchPredicate = textSearchPredicate.Or(q =>
                        q.Name.Contains(textSearch) || q.MetadataContent.Contains(textSearch));
                }

                query = query.Where(textSearchPredicate);
            }

            // FullTextSearch is added as a separate Where, so it is ANDed with the list search and
            // a row must match both when both are given.
            if (!(string.IsNullOrWhiteSpace(queryModel.FullTextSearch)))
            {
                var textSearch = queryModel.FullTextSearch;
                query = query.Where(q => q.Name.Contains(textSearch) || q.MetadataContent.Contains(textSearch));
            }

            // With no Type given, only periods whose own Type is null or empty are returned, not
            // periods of every type.
            if (!string.IsNullOrEmpty(queryModel.Type))
            {
                query = query.Where(x => x.Type == queryModel.Type);
            }
            else
            {
                query = query.Where(x => string.IsNullOrEmpty(x.Type));
            }

            if (queryModel.StatusEnumObj != null)
            {
                query = query.Where(x => x.Status == (int)queryModel.StatusEnumObj);
            }

            // Date filters compare calendar dates only and ignore time of day; FromDate and ToDate
            // together keep periods lying inside the range, so days 1 to 31 keep a period running
            // from day 5 to day 20.
            if (queryModel.CreatedOnDate.HasValue)
            {
                query = query.Where(x => x.CreatedOnDate.Value.Date == queryModel.CreatedOnDate.Value.Date);
            }

            if (queryModel.FromDate.HasValue)
            {
                query = query.Where(x => x.FromDate.Date >= queryModel.FromDate.Value.Date);
            }

            if (queryModel.ToDate.HasValue)
            {
                query = query.Where(x => x.ToDate.Date <= queryModel.ToDate.Value.Date);
            }

            // The newest-modified-first order applies only when no sort is requested; otherwise
            // the formatted sort string goes to GetPagedAsync and the query carries no ordering of
            // its own.
            string sortObj = string.Empty;
            if (string.IsNullOrWhiteSpace(queryModel.Sort))
            {
                query = query.OrderByDescending(x => x.LastModifiedOnDate);
            }
            else
            {
                sortObj = QueryUtils.FormatSortInput(queryModel.Sort);
            }

            return await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sortObj);
        }

        public virtual async Task<TransactionControlPeriodEntity> FindAsync(Guid applicationId, Guid id)
        {
            // The cache key holds the application id and the id, so a period cached for one
            // application is never returned to another.
            string cacheKey = BuildCacheKey(applicationId, id);

            // The query is the value factory for GetOrCreate; AsNoTracking leaves the returned
            // entity unattached to the context, which is why the write methods call Update on it.
            return await _cacheService.GetOrCreate(cacheKey, async () =>
            {
                return await _dataContext.TransactionControlPeriods.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            });
        }

        public virtual async Task<TransactionControlPeriodEntity> SaveAsync(Guid applicationId, TransactionControlPeriodEntity period, Guid actorId)
        {
            // Delegates to the batch overload with a one-element array and returns its single
            // result, so single saves follow the same insert-or-update rules.
            var res = await SaveAsync(applicationId, new[] { period }, actorId);
            return res.FirstOrDefault();
        }

        public virtual async Task<IEnumerable<TransactionControlPeriodEntity>> SaveAsync(Guid applicationId, IEnumerable<TransactionControlPeriodEntity> periods, Guid actorId)
        {
            var updated = new List<TransactionControlPeriodEntity>();
            foreach (var period in periods)
            {
                TransactionControlPeriodEntity dbPeriodModel = null;
                // An empty Id means insert under a fresh Guid; a non-empty Id that FindAsync
                // cannot find in this application is inserted under that same Id.
                if (period.Id != Guid.Empty)
                {
                    dbPeriodModel = await FindAsync(applicationId, period.Id);
                }
                else
                {
                    period.Id = Guid.NewGuid();
                }

                if (dbPeriodModel != null)
                {
                    dbPeriodModel.Id = period.Id;

                    // Only these fields are copied onto the stored row; creation tracking and the
                    // upload flags keep their stored values.
                    dbPeriodModel.Name = period.Name;
                    dbPeriodModel.Type = period.Type;
                    dbPeriodModel.FromDate = period.FromDate;
                    dbPeriodModel.ToDate = period.ToDate;
                    dbPeriodModel.Status = period.Status;
                    dbPeriodModel.MetadataContentObjs = period.MetadataContentObjs;
                    dbPeriodModel.MetadataObjs = period.MetadataObjs;
                    dbPeriodModel.MetaContentType = period.MetaContentType;

                    // ApplicationId is forced to the caller's application, so a payload cannot
                    // move a period to another application.
                    dbPeriodModel.ApplicationId = applicationId;
                    dbPeriodModel.UpdateTracking(actorId);

                    _dataContext.TransactionControlPeriods.Update(dbPeriodModel);

                    InvalidCache(applicationId, dbPeriodModel.Id);

                    updated.Add(dbPeriodModel);
                }
                else
                {
                    // When new, assign application and tracking data
                    TransactionControlPeriodEntity newDbPeriodModel = period;
                    newDbPeriodModel.ApplicationId = applicationId;
                    newDbPeriodModel.CreateTracking(actorId);
                    newDbPeriodModel.UpdateTracking(actorId);
                    // A null cached by the lookup above is dropped, so the next save finds the row.
                    InvalidCache(applicationId, newDbPeriodModel.Id);
                    _dataContext.TransactionControlPeriods.Add(newDbPeriodModel);
                    updated.Add(newDbPeriodModel);
                }
            }

            // One SaveChangesAsync after the loop writes all staged inserts and updates; an empty
            // input still calls it and returns an empty list.
            await _dataContext.SaveChangesAsync();
            return updated;
        }

        public virtual async Task<IEnumerable<TransactionControlPeriodEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<TransactionControlPeriodPatchRequestModel> periods, Guid actorId)
        {
            var updated = new List<TransactionControlPeriodEntity>();
            foreach (var period in periods)
            {
                // createNew is set when the Id is empty or no stored period matches, and decides
                // between Add with creation tracking and Update below.
                var createNew = false;
                TransactionControlPeriodEntity dbPeriodModel = null;
                if (period.Id != Guid.Empty)
                {
                    dbPeriodModel = await FindAsync(applicationId, period.Id);
                }
                else
                {
                    createNew = true;
                }

                if (dbPeriodModel == null)
                {
                    createNew = true;
                    // A new entity starts as an AutoMap copy of the request, then passes through
                    // the same field-by-field assignments below as an existing one.
                    dbPeriodModel = period.AutoMap<TransactionControlPeriodPatchRequestModel, TransactionControlPeriodEntity>();
                    if (dbPeriodModel.Id == Guid.Empty)
                    {
                        dbPeriodModel.Id = Guid.NewGuid();
                    }
                }
                dbPeriodModel.ApplicationId = applicationId;

                // A field is overwritten only when the request carries a value; null or empty
                // strings and null nullables keep the stored value, so a patch cannot clear Name
                // or MetaContentType.
                if (!string.IsNullOrEmpty(period.Name))
                {
                    dbPeriodModel.Name = period.Name;
                }

                if (period.FromDate != null)
                {
                    dbPeriodModel.FromDate = period.FromDate.Value;
                }

                if (period.ToDate != null)
                {
                    dbPeriodModel.ToDate = period.ToDate.Value;
                }

                if (period.StatusEnumObj != null)
                {
                    dbPeriodModel.StatusEnumObj = period.StatusEnumObj.Value;
                }

                if (period.MetadataContentObjs != null)
                {
                    dbPeriodModel.MetadataContentObjs = period.MetadataContentObjs;
                }

                if (period.MetadataObjs != null)
                {
                    dbPeriodModel.MetadataObjs = period.MetadataObjs;
                }

                if (!string.IsNullOrEmpty(period.MetaContentType))
                {
                    dbPeriodModel.MetaContentType = period.MetaContentType;
                }

                if (period.IsCompletedUploadFile != null)
                {
                    dbPeriodModel.IsCompletedUploadFile = period.IsCompletedUploadFile.Value;
                }
                if (period.IsErrorUploadFile != null)
                {
                    dbPeriodModel.IsErrorUploadFile = period.IsErrorUploadFile;
                }
                if(period.IsAllowToUploadFile != null)
                {
                    dbPeriodModel.IsAllowToUploadFile = period.IsAllowToUploadFile;
                }
                if (period.IsAllowToDownloadFile != null)
                {
                    dbPeriodModel.IsAllowToDownloadFile = period.IsAllowToDownloadFile;
                }

                // The cache entry is removed for new and existing periods alike, before the entity
                // is staged on the context.
                InvalidCache(applicationId, dbPeriodModel.Id);
                if (createNew)
                {
                    dbPeriodModel.CreateTracking(actorId);
                    dbPeriodModel.UpdateTracking(actorId);
                    _dataContext.TransactionControlPeriods.Add(dbPeriodModel);
                }
                else
                {
                    dbPeriodModel.UpdateTracking(actorId);
                    _dataContext.TransactionControlPeriods.Update(dbPeriodModel);
                }

                updated.Add(dbPeriodModel);
            }

            await _dataContext.SaveChangesAsync();

            return updated;
        }

        public virtual async Task<IEnumerable<TransactionControlPeriodEntity>> DeleteAsync(Guid applicationId, IEnumerable<Guid> ids, Guid actorId)
        {
            // Only rows of this application are loaded, so ids that are unknown or belong to
            // another application are skipped, and the result lists just the rows removed.
            var res = await _dataContext.TransactionControlPeriods.Where(x => x.ApplicationId == applicationId && ids.Contains(x.Id)).ToListAsync();
            _dataContext.TransactionControlPeriods.RemoveRange(res);
            // Each removed period's cache entry is dropped so that FindAsync stops returning it.
            res.ForEach(x => InvalidCache(applicationId, x.Id));
            await _dataContext.SaveChangesAsync();
            return res;
        }

        protected void InvalidCache(Guid applicationId, Guid id)
        {
            string cacheKey = BuildCacheKey(applicationId, id);
            _cacheService.Remove(cacheKey);
        }

        /// <summary>
        /// FindAsync and InvalidCache both build keys here, which is what lets a removal hit the
        /// entry that a read created.
        /// </summary>
        protected string BuildCacheKey(Guid applicationId, Guid id)
        {
            // The prefix already ends in a hyphen, so keys contain a double hyphen before the
            // application id and the id.
            return $"{CachePrefix}-{applicationId}-{id}";
        }
    }
}
