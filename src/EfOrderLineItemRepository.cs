/*
 * Reads and writes order line items through an Entity Framework context, and every method limits
 * its rows to one application id. Reads use AsNoTracking queries. The two listing methods share
 * BuildQuery, which adds optional filters from the query model and switches to a raw SQL base when
 * metadata filters are present. The save, patch and delete methods load rows untracked, attach
 * them with Add, Update or RemoveRange, and write the whole batch with one SaveChangesAsync at the
 * end.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;
using GALREVAN.OrderService.Business.Models;
using GALREVAN.OrderService.DB;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Metadata.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.OrderService.Business
{
	public class EfOrderLineItemRepository : IOrderLineItemRepository
    {
        private const string CachePrefix = "BaseOrderLineItem-";

		private readonly OrderServiceDbContext _dataContext;
		private readonly ICacheService _cacheService;
        /// <summary>
        /// Resolves the table name for the entity from the EF model on each access, so the raw SQL
        /// in BuildQuery follows the configured mapping.
        /// </summary>
        private string OrderLineItemTableName => _dataContext.Model.FindEntityType(typeof(BaseOrderLineItemEntity)).GetTableName();

        public EfOrderLineItemRepository(OrderServiceDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public virtual async Task<IEnumerable<BaseOrderLineItemEntity>> ListAllAsync(Guid applicationId, OrderLineItemQueryModel queryModel)
        {
            // BuildQuery applies no paging or ordering, so these two values only change the
            // caller's model, and the result holds every matching row in database order.
            queryModel.CurrentPage = 1; queryModel.PageSize = 9999;
            return await BuildQuery(applicationId, queryModel).ToListAsync();
        }

        public virtual async Task<Pagination<BaseOrderLineItemEntity>> GetAllAsync(Guid applicationId, OrderLineItemQueryModel queryModel)
        {
            // Missing paging falls back to page 1 of 20 rows, and these values are written back
            // into the caller's model before use.
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20;
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;

            var q = BuildQuery(applicationId, queryModel);

            var sort = string.Empty;
            // An empty sort and the literal "-LastModifiedOnDate" both give the fixed order by
            // OrderId, then OrderFormId, with an empty sort string passed on. Any other value is
            // normalised by FormatSortInput and handed to GetPagedAsync in place of a LINQ
            // OrderBy.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                q = q.OrderBy(x => x.OrderId).ThenBy(x => x.OrderFormId);
            }
            else
            {
                sort = QueryUtils.FormatSortInput(queryModel.Sort);
            }
            return await q.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sort);
        }

        public virtual async Task<IEnumerable<BaseOrderLineItemEntity>> GetByOrderFormAsync(Guid applicationId, Guid orderFormId)
        {
            return await _dataContext.BaseOrderLineItems.AsNoTracking()
                    .Where(x => x.ApplicationId == applicationId && x.OrderFormId == orderFormId).ToListAsync();
        }

        public virtual async Task<IEnumerable<BaseOrderLineItemEntity>> GetByOrderAsync(Guid applicationId, Guid orderId)
        {
            return await _dataContext.BaseOrderLineItems.AsNoTracking()
                    .Where(x => x.ApplicationId == applicationId && x.OrderId == orderId).ToListAsync();
        }

        /// <summary>
        /// Matches on the ItemId string with no ordering, so if several rows in the form share it,
        /// the one returned is whichever the database yields first. Returns null when none match.
        /// </summary>
        public virtual async Task<BaseOrderLineItemEntity> GetByOrderAndOrderFormAsync(Guid applicationId, Guid orderId, Guid orderFormId, string itemId)
        {
            return await _dataContext.BaseOrderLineItems.AsNoTracking()
                .Where(x => x.ApplicationId == applicationId && x.OrderId == orderId && x.OrderFormId == orderFormId && x.ItemId == itemId)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Same lookup as the overload above, keyed by the line item's Guid instead of its ItemId
        /// string.
        /// </summary>
        public virtual async Task<BaseOrderLineItemEntity> GetByOrderAndOrderFormAsync(Guid applicationId, Guid orderId, Guid orderFormId, Guid lineItemId)
        {
            return await _dataContext.BaseOrderLineItems.AsNoTracking()
                .Where(x => x.ApplicationId == applicationId && x.OrderId == orderId && x.OrderFormId == orderFormId && x.LineItemId == lineItemId)
                .FirstOrDefaultAsync();
        }

        public virtual async Task<BaseOrderLineItemEntity> FindAsync(Guid applicationId, Guid id)
        {
            // The result is untracked, so a caller that changes it must attach it again, as
            // SaveAsync does with Update.
            return await _dataContext.BaseOrderLineItems.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.LineItemId == id);
        }

        public virtual async Task<BaseOrderLineItemEntity> FindByOrderAsync(Guid applicationId, Guid id, Guid orderId)
        {
            return await _dataContext.BaseOrderLineItems.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.LineItemId == id && x.OrderId == orderId);
        }

        public virtual Task<IEnumerable<BaseOrderLineItemEntity>> SaveAsync(Guid applicationId, BaseOrderLineItemEntity lineItem, Guid actorId)
        {
            // Wraps the single item in an array so it follows the batch path and returns a
            // one-element list.
            return SaveAsync(applicationId, new[] { lineItem }, actorId);
        }

        public virtual async Task<IEnumerable<BaseOrderLineItemEntity>> SaveAsync(Guid applicationId, IEnumerable<BaseOrderLineItemEntity> lineItems, Guid actorId)
        {
            var updated = new List<BaseOrderLineItemEntity>();

            foreach (var lineItem in lineItems)
            {
                // Checks run inside the loop, so a bad item throws before SaveChangesAsync. Items
                // earlier in the list have already been added to the context but are not written
                // by this call.
                if (lineItem.OrderId == Guid.Empty)
                {
                    throw new ArgumentException("OrderIdMissing");
                }

                if (lineItem.OrderFormId == Guid.Empty)
                {
                    throw new ArgumentException("OrderFormIdMissing");
                }

                BaseOrderLineItemEntity exists = null;
                // Record has an ID and possibly exists
                if (lineItem.LineItemId != Guid.Empty)
                {
                    // The lookup uses only the application and line item id. An id that has no row
                    // under this application leaves exists null, so the item is treated as new and
                    // keeps the id it was sent with.
                    exists = await FindAsync(applicationId, lineItem.LineItemId);
                }

                // It's a new Entity as Id is not set yet... so assign a new Guid.
                if (lineItem.LineItemId == Guid.Empty)
                {
                    // New ids are generated here rather than by the database, so returned entities
                    // carry their keys before SaveChangesAsync runs.
                    lineItem.LineItemId = Guid.NewGuid();
                }

                // This stamps the incoming object, which becomes the inserted row when the item is
                // new. An existing row already has this application through the lookup filter.
                lineItem.ApplicationId = applicationId;

                if (exists is null)
                {
                    // A new row gets both the creation and update stamps from the same actor.
                    lineItem.CreateTracking(actorId);
                    lineItem.UpdateTracking(actorId);

                    _dataContext.BaseOrderLineItems.Add(lineItem);
                    updated.Add(lineItem);

                    continue;
                }

                // Update with new values
                exists.OrderId = lineItem.OrderId;
                // Every listed field is overwritten, even with null, so a caller must send the
                // full item. Fields not assigned here, such as ApplicationId, keep their stored
                // values.
                exists.OrderFormId = lineItem.OrderFormId;
                exists.CustomerId = lineItem.CustomerId;
                exists.CustomerName = lineItem.CustomerName;
                exists.Description = lineItem.Description;
                exists.ItemId = lineItem.ItemId;
                exists.ItemName = lineItem.ItemName;
                exists.ItemDescription = lineItem.ItemDescription;
                exists.Quantity = lineItem.Quantity;
                exists.Unit = lineItem.Unit;
                exists.PlacedPrice = lineItem.PlacedPrice;
                exists.ListPrice = lineItem.ListPrice;
                exists.LineItemDiscountAmount = lineItem.LineItemDiscountAmount;
                exists.OrderLevelDiscountAmount = lineItem.OrderLevelDiscountAmount;
                exists.ExtendPrice = lineItem.ExtendPrice;
                exists.ReturnReason = lineItem.ReturnReason;
                exists.OrigLineItemId = lineItem.OrigLineItemId;
                exists.ReturnQuantity = lineItem.ReturnQuantity;
                exists.SaleTax = lineItem.SaleTax;
                exists.TaxCategoryId = lineItem.TaxCategoryId;
                exists.OrderStatusObj = lineItem.OrderStatusObj;
                exists.MetaContentType = lineItem.MetaContentType;
                exists.MetadataContentObjs = lineItem.MetadataContentObjs;
                exists.IsSync = lineItem.IsSync;
                exists.UpdateTracking(actorId);

                // exists came from an untracked query, so Update attaches it and marks the whole
                // row as modified.
                _dataContext.BaseOrderLineItems.Update(exists);
                updated.Add(exists);
            }

            // One SaveChangesAsync writes the whole batch. The returned list follows input order
            // and holds the stored entity for updates and the incoming object for inserts.
            await _dataContext.SaveChangesAsync();
            return updated;
        }

        public virtual async Task<IEnumerable<BaseOrderLineItemEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderLineItemPatchUpdateModel> lineItems, Guid actorId)
        {
            var updated = new List<BaseOrderLineItemEntity>();

            foreach (var lineItem in lineItems)
            {
                bool added = false;
                BaseOrderLineItemEntity exists = null;
                // Only OrderId is required here. Unlike SaveAsync, OrderFormId may be omitted.
                if (!lineItem.OrderId.HasValue || lineItem.OrderId == Guid.Empty)
                {
                    throw new ArgumentException("OrderIdMissing");
                }
                
                // Record has an ID and possibly exists
                if (lineItem.LineItemId != Guid.Empty)
                {
                    exists = await FindAsync(applicationId, lineItem.LineItemId);
                    added = false;
                }
                else
                {
                    // The new id is set on the patch model before AutoMap below, so an entity
                    // mapped from it can carry this id.
                    lineItem.LineItemId = Guid.NewGuid();
                    added = true;
                }

                // Reached both for an empty id and for an id that has no row under this
                // application. In either case a new entity is built from the patch model and
                // inserted.
                if (exists == null)
                {
                    added = true;
                    exists = lineItem.AutoMap<OrderLineItemPatchUpdateModel, BaseOrderLineItemEntity>();
                }

                // Update with new values
                if (lineItem.OrderId.HasValue)
                    exists.OrderId = lineItem.OrderId.Value;

                // Each field is copied only when the patch supplies it, so a null leaves the
                // stored value unchanged and no field can be cleared to null through this method.
                if (lineItem.OrderFormId.HasValue)
                    exists.OrderFormId = lineItem.OrderFormId.Value;

                if (lineItem.CustomerId != null)
                    exists.CustomerId = lineItem.CustomerId;

                if (lineItem.CustomerName != null)
                    exists.CustomerName = lineItem.CustomerName;

                if (lineItem.Description != null)
                    exists.Description = lineItem.Description;

                if (lineItem.ItemId != null)
                    exists.ItemId = lineItem.ItemId;

                if (lineItem.ItemName != null)
                    exists.ItemName = lineItem.ItemName;

                if (lineItem.ItemDescription != null)
                    exists.ItemDescription = lineItem.ItemDescription;

                if (lineItem.Quantity.HasValue)
                    exists.Quantity = lineItem.Quantity.Value;

                // The patch model's StatusObj sets the entity's OrderStatusObj.
                if (lineItem.StatusObj.HasValue)
                    exists.OrderStatusObj = lineItem.StatusObj.Value;

                if (lineItem.MetaContentType != null)
                    exists.MetaContentType = lineItem.MetaContentType;

                if (lineItem.MetadataContentObjs != null)
                    exists.MetadataContentObjs = lineItem.MetadataContentObjs;

                // The application is stamped on every row, new or patched, after the field copies.
                exists.ApplicationId = applicationId;

                if (added)
                {
                    exists.CreateTracking(actorId);
                    exists.UpdateTracking(actorId);

                    _dataContext.BaseOrderLineItems.Add(exists);
                }
                else
                {
                    exists.UpdateTracking(actorId);

                    // Patched rows are untracked copies, so Update attaches them and marks the
                    // whole row as modified, not only the supplied fields.
                    _dataContext.BaseOrderLineItems.Update(exists);
                }

                updated.Add(exists);
            }

            await _dataContext.SaveChangesAsync();
            return updated;
        }

        public virtual async Task<IEnumerable<BaseOrderLineItemEntity>> DeleteAsync(Guid applicationId, IEnumerable<Guid> ids, Guid actorId)
        {
            // Rows are read first with the application filter, so unknown ids and ids from other
            // applications are skipped, and the returned list shows what was actually removed. An
            // empty id list removes nothing.
            var res = await _dataContext.BaseOrderLineItems.AsNoTracking().Where(x => x.ApplicationId == applicationId && ids.Contains(x.LineItemId)).ToListAsync();
            // RemoveRange attaches the untracked rows and marks them deleted for the
            // SaveChangesAsync that follows.
            _dataContext.BaseOrderLineItems.RemoveRange(res);
            await _dataContext.SaveChangesAsync();
            return res;
        }

        private IQueryable<BaseOrderLineItemEntity> BuildQuery(Guid applicationId, OrderLineItemQueryModel queryModel)
        {
            // Every listing starts from rows of this application only.
            var query = _dataContext.BaseOrderLineItems.AsNoTracking().Where(x => x.ApplicationId == applicationId);
            if (queryModel.MetaDataQueries != null && queryModel.MetaDataQueries.Count > 0)
            {

                var dict = new Dictionary<string, object>();
                // BuildMetadataQuery is given dict to fill with parameters and returns the WHERE
                // fragment appended below.
                var metaWhere = queryModel.BuildMetadataQuery<BaseOrderLineItemEntity>(dict);

                var rawSql = $"SELECT * FROM dbo.{OrderLineItemTableName} WHERE [ApplicationId]=@ApplicationId ";
                // TryAdd keeps an @ApplicationId entry if the metadata builder already placed one.
                dict.TryAdd("@ApplicationId", applicationId.ToString());

                // The MetadataContent IS NOT NULL guard is added only when there is a metadata
                // condition, so an empty fragment leaves a plain per-application query.
                if (!string.IsNullOrEmpty(metaWhere))
                {
                    rawSql += $@"AND [MetadataContent] IS NOT NULL AND {metaWhere}";
                }

                // The raw query replaces the earlier base, and EF composes every Where added below
                // on top of it. AsNoTracking is applied again because the replaced query carried
                // it.
                query = _dataContext.BaseOrderLineItems.FromSqlRaw(rawSql, dict.ConvertToSqlParameters()).AsNoTracking();
            }

            if (!string.IsNullOrWhiteSpace(queryModel.CustomerId))
            {
                query = query.Where(x => x.CustomerId == queryModel.CustomerId);
            }

            if (queryModel.OrderId.HasValue)
            {
                query = query.Where(x => x.OrderId == queryModel.OrderId);
            }

            if (queryModel.OrigLineItemId.HasValue)
            {
                query = query.Where(x => x.OrigLineItemId == queryModel.OrigLineItemId);
            }

            if (queryModel.OrderFormId.HasValue)
            {
                query = query.Where(x => x.OrderFormId == queryModel.OrderFormId);
            }

            if (queryModel.ListId != null && queryModel.ListId.Any())
            {
                query = query.Where(x => queryModel.ListId.Contains(x.LineItemId));
            }

            if (queryModel.ListItemId != null && queryModel.ListItemId.Any())
            {
                query = query.Where(x => queryModel.ListItemId.Contains(x.ItemId));
            }

            // The status is filtered to this exact value and also appended to ListOrderStatusObj,
            // which changes the caller's model. With OrderStatusObj = A and ListOrderStatusObj =
            // [B, C], the query becomes Status == A AND (Status == B or C or A), so only A rows
            // remain.
            if (queryModel.OrderStatusObj.HasValue)
            {
                query = query.Where(x => x.Status == (int)queryModel.OrderStatusObj.Value);

                var orderStatusList = new List<OrderStatusEnum>() { queryModel.OrderStatusObj.Value };
                if (queryModel.ListOrderStatusObj != null && queryModel.ListOrderStatusObj.Any())
                {
                    queryModel.ListOrderStatusObj.AddRange(orderStatusList);
                }
                else
                {
                    queryModel.ListOrderStatusObj = orderStatusList;
                }
            }

            if (queryModel.ListOrderStatusObj != null && queryModel.ListOrderStatusObj.Any())
            {
                // Statuses are ORed into one predicate. The surrounding check keeps the list
                // non-empty, so at least one condition is added.
                var predicate = PredicateBuilder.New<BaseOrderLineItemEntity>();

                foreach (var status in queryModel.ListOrderStatusObj.Select(x => (int)x))
                {
                    predicate = predicate.Or(x => x.Status == status);
                }

                query = query.Where(predicate);
            }

            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                var predicateSearch = PredicateBuilder.New<BaseOrderLineItemEntity>();

                // Terms are ORed, and each matches when any of the four columns contains it. The
                // foreach variable is captured per iteration, so each predicate keeps its own
                // term.
                foreach (var text in queryModel.ListTextSearch)
                {
                    predicateSearch = predicateSearch.Or(q =>
                        q.ItemName.Contains(text) ||
                        q.ItemDescription.Contains(text) ||
                        q.Description.Contains(text) ||
                        q.MetadataContent.Contains(text));
                }

                query = query.Where(predicateSearch);
            }

            // FullTextSearch is ANDed with the list search above, so a row must match both when
            // both are given.
            if (!string.IsNullOrWhiteSpace(queryModel.FullTextSearch))
            {
                var text = queryModel.FullTextSearch;
                query = query.Where(q =>
                             q.ItemName.Contains(text) ||
                             q.ItemDescription.Contains(text) ||
                             q.Description.Contains(text) ||
                             q.MetadataContent.Contains(text));
            }

            // The query is still unexecuted here, so callers can add ordering and paging before it
            // runs.
            return query;
        }
    }

    /// <summary>
    /// Plain pair of a line item's Guid and its ItemId string.
    /// </summary>
    public class LineItemCheckExist
    {
        public Guid LineItemId { get; set; }
        public string ItemId { get; set; }

    }

    /// <summary>
    /// Flat line-item row combining the item with its order's id, number and name, plus its
    /// quantity.
    /// </summary>
    public class LineItemCountByItemIdModel
    {
        public Guid LineItemId { get; set; }
        public string ItemId { get; set; }
        public string ItemName { get; set; }
        public Guid OrderId { get; set; }
        public string OrderNumber { get; set; }
        public string OrderName { get; set; }
        public double Quantity { get; set; }
    }
}
