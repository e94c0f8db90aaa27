/*
 * Reads and writes order form rows in the Entity Framework context, always scoped to the
 * application id passed into each method. Lookups run untracked queries and return null when
 * nothing matches. The listing method layers status, any-term and full-text filters on the
 * application filter before paging. The single-form save wraps its argument in an array and defers
 * to the batch save, which, like the patch update, uses the id lookup to choose between insert and
 * update and writes the whole batch with one SaveChangesAsync call at the end. Deletion loads the
 * matching rows first and removes them in one save.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.OrderService.DB;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Business.Models;

namespace GALREVAN.OrderService.Business
{
    public class EfOrderFormRepository : IOrderFormRepository
    {
        private const string CachePrefix = "BaseOrderForm-";
        private readonly OrderServiceDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public EfOrderFormRepository(OrderServiceDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public virtual async Task<Pagination<BaseOrderFormEntity>> GetAllAsync(Guid applicationId, OrderFormQueryModel queryModel)
        {
            // Missing paging values are written back into the caller's query model, defaulting to
            // page 1 with 20 rows, so the later .Value reads cannot fail.
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20;
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;
            var query = _dataContext.BaseOrderForms.Where(x => x.ApplicationId == applicationId);

            if (queryModel.StatusObj != null)
            {
                // The status column is compared against the enum's integer value.
                query = query.Where(x => x.Status == (int)queryModel.StatusObj.Value);
            }

            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                // Each search term adds an OR branch on the metadata content, so a form matches if
                // it contains any one term; for terms red and blue plus a full-text search of xl,
                // the query keeps rows containing (red or blue) and xl.
                var conditions = LinqKit.PredicateBuilder.New<BaseOrderFormEntity>();
                foreach (var item in queryModel.ListTextSearch)
                {
                    conditions = conditions.Or(q => q.MetadataContent.Contains(item));
                }

                query = query.Where(conditions);
            }

            if (!string.IsNullOrWhiteSpace(queryModel.FullTextSearch))
            {
                string fullTextSearch = queryModel.FullTextSearch;
                query = query.Where(q => q.MetadataContent.Contains(fullTextSearch));
            }

            var sortBy = string.Empty;
            // An empty sort, or the value -LastModifiedOnDate, falls back to a fixed order by
            // order id then form id and leaves sortBy empty; any other value is formatted by
            // QueryUtils and handed to the pager.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                query = query.OrderBy(x => x.OrderId).ThenBy(x => x.OrderFormId);
            }
            else
            {
                sortBy = QueryUtils.FormatSortInput(queryModel.Sort);
            }

            return await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sortBy);
        }

        public virtual async Task<IEnumerable<BaseOrderFormEntity>> GetByOrderAsync(Guid applicationId, Guid orderId)
        {
            // Untracked, so the context does not watch the returned entities for changes.
            var query = _dataContext.BaseOrderForms.AsNoTracking().Where(x => x.ApplicationId == applicationId && x.OrderId == orderId);
            return await query.ToListAsync();
        }

        public virtual async Task<BaseOrderFormEntity?> FindAsync(Guid applicationId, Guid orderFormId)
        {
            // Returns null when no row in this application has the id; SaveAsync and
            // PatchUpdateAsync use this to choose between insert and update.
            var query = _dataContext.BaseOrderForms.AsNoTracking().Where(x => x.ApplicationId == applicationId && x.OrderFormId == orderFormId);

            return await query.FirstOrDefaultAsync();
        }

        /// <summary>
        /// If an order has several forms of the given type, the first row returned is used, with no
        /// ordering applied.
        /// </summary>
        public virtual async Task<BaseOrderFormEntity?> FindAsync(Guid applicationId, Guid orderId, string orderType)
        {
            var query = _dataContext.BaseOrderForms.AsNoTracking().Where(x => x.ApplicationId == applicationId && x.Type == orderType && x.OrderId == orderId);

            return await query.FirstOrDefaultAsync();
        }

        /// <summary>
        /// Matches only when the form id also belongs to the given order, so a form id from another
        /// order gives null.
        /// </summary>
        public virtual async Task<BaseOrderFormEntity?> FindByOrderAsync(Guid applicationId, Guid orderId, Guid orderFormId)
        {
            var query = _dataContext.BaseOrderForms.AsNoTracking().Where(x => x.ApplicationId == applicationId && x.OrderFormId == orderFormId && x.OrderId == orderId);

            return await query.FirstOrDefaultAsync();
        }

        public virtual async Task<BaseOrderFormEntity?> FindByNameAsync(Guid applicationId, Guid orderId, string orderFormName)
        {
            var query = _dataContext.BaseOrderForms
                .AsNoTracking()
                .Where(x => x.ApplicationId == applicationId && x.Name == orderFormName && x.OrderId == orderId);
            return await query.FirstOrDefaultAsync();
        }

        public virtual async Task<BaseOrderFormEntity?> FindByTypeAsync(Guid applicationId, Guid orderId, string orderFormType)
        {
            var query = _dataContext.BaseOrderForms
                .AsNoTracking()
                .Where(x => x.ApplicationId == applicationId && x.Type == orderFormType && x.OrderId == orderId);
            return await query.FirstOrDefaultAsync();
        }

        public virtual async Task<BaseOrderFormEntity> SaveAsync(Guid applicationId, BaseOrderFormEntity orderForm, Guid actorId)
        {
            // A batch of one; returns the saved entity, or null if the batch returned nothing.
            var retData = await SaveAsync(applicationId, new[] { orderForm }, actorId);
            return retData.FirstOrDefault();
        }

        public virtual async Task<IEnumerable<BaseOrderFormEntity>> SaveAsync(Guid applicationId, IEnumerable<BaseOrderFormEntity> orderForms, Guid actorId)
        {
            var updated = new List<BaseOrderFormEntity>();
            foreach (var orderForm in orderForms)
            {
                BaseOrderFormEntity? c = null;

                // A missing order id aborts the whole call before SaveChangesAsync, so no form in
                // the batch is written by this call, including ones handled earlier in the loop.
                if (orderForm.OrderId == Guid.Empty)
                {
                    // No order id
                    throw new ArgumentException("OrderIdMissing");
                }

                // A caller-supplied id that matches no row leaves c null, so the form is inserted
                // under that id rather than rejected.
                if (orderForm.OrderFormId != Guid.Empty)
                {
                    c = await FindAsync(applicationId, orderForm.OrderFormId);
                }

                if (orderForm.OrderFormId == Guid.Empty)
                {
                    orderForm.OrderFormId = Guid.NewGuid();
                }
                
                // The application id always comes from the argument and overrides whatever the
                // incoming entity carried.
                orderForm.ApplicationId = applicationId;

                if (c != null)
                {
                    // Every listed field is copied from the incoming form, including null or
                    // default values, onto the loaded entity; fields not listed here keep their
                    // stored values.
                    c.OrderId = orderForm.OrderId;
                    c.Name = orderForm.Name;
                    c.OrderNumber = orderForm.OrderNumber;
                    c.BillingAddressId = orderForm.BillingAddressId;

                    c.DiscountAmount = orderForm.DiscountAmount;
                    c.SubTotal = orderForm.SubTotal;
                    c.ShippingTotal = orderForm.ShippingTotal;
                    c.HandlingTotal = orderForm.HandlingTotal;
                    c.TaxTotal = orderForm.TaxTotal;
                    c.Total = orderForm.Total;
                    c.AuthorizedPaymentTotal = orderForm.AuthorizedPaymentTotal;
                    c.CapturedPaymentTotal = orderForm.CapturedPaymentTotal;
                    c.Description = orderForm.Description;

                    c.StatusObj = orderForm.StatusObj;

                    c.MetadataObjs = orderForm.MetadataObjs;

                    c.MetaContentType = orderForm.MetaContentType;
                    c.MetadataContentObjs = orderForm.MetadataContentObjs;
                    c.IsSync = orderForm.IsSync;

                    // The loaded entity came from an untracked query, so Update attaches it and
                    // marks it modified.
                    c.UpdateTracking(actorId);
                    _dataContext.BaseOrderForms.Update(c);

                    updated.Add(c);
                }
                else
                {
                    c = orderForm;
                    // New forms get both creation and update tracking stamped with the same actor.
                    c.CreateTracking(actorId);
                    c.UpdateTracking(actorId);
                    _dataContext.BaseOrderForms.Add(c);

                    updated.Add(c);
                }
            }

            // One SaveChangesAsync covers the whole batch; the returned list holds the entities as
            // written, in input order.
            await _dataContext.SaveChangesAsync();

            return updated;
        }

        public virtual async Task<IEnumerable<BaseOrderFormEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderFormPatchUpdateModel> orderForms, Guid actorId)
        {
            var updated = new List<BaseOrderFormEntity>();
            foreach (var orderForm in orderForms)
            {
                BaseOrderFormEntity? c = null;
                bool isNew = false;

                // Unlike the full save, the patch model's order id is nullable, so both null and
                // empty are rejected.
                if (orderForm.OrderId == null || orderForm.OrderId == Guid.Empty)
                {
                    throw new ArgumentException("OrderIdMissing");
                }

                // An id that matches no row in this application still ends up as an insert under
                // that id, because c stays null and isNew is set below.
                if (orderForm.OrderFormId != Guid.Empty)
                {
                    c = await FindAsync(applicationId, orderForm.OrderFormId);

                    isNew = false;
                }
                else
                {
                    orderForm.OrderFormId = Guid.NewGuid();
                    isNew = true;
                }

                if (c == null)
                {
                    isNew = true;
                    // A new form starts as an AutoMapper copy of the patch model; the
                    // field-by-field steps below then apply to new and existing forms alike.
                    c = AutoMapperUtils.AutoMap<OrderFormPatchUpdateModel, BaseOrderFormEntity>(orderForm);
                }
                if (orderForm.OrderId != null)
                {
                    c.OrderId = orderForm.OrderId.Value;
                }
                // Strings are applied only when not null or whitespace, and numbers only when not
                // null, so a patch can set these fields but never clear them.
                if (!string.IsNullOrWhiteSpace(orderForm.Name))
                {
                    c.Name = orderForm.Name;
                }

                if (!string.IsNullOrWhiteSpace(orderForm.OrderNumber))
                {
                    c.OrderNumber = orderForm.OrderNumber;
                }

                if (!string.IsNullOrWhiteSpace(orderForm.BillingAddressId))
                {
                    c.BillingAddressId = orderForm.BillingAddressId;
                }

                if (orderForm.DiscountAmount != null)
                {
                    c.DiscountAmount = orderForm.DiscountAmount.Value;
                }

                if (orderForm.SubTotal != null)
                {
                    c.SubTotal = orderForm.SubTotal.Value;
                }

                if (orderForm.ShippingTotal != null)
                {
                    c.ShippingTotal = orderForm.ShippingTotal.Value;
                }

                if (orderForm.HandlingTotal != null)
                {
                    c.HandlingTotal = orderForm.HandlingTotal.Value;
                }

                if (orderForm.TaxTotal != null)
                {
                    c.TaxTotal = orderForm.TaxTotal.Value;
                }

                if (orderForm.Total != null)
                {
                    c.Total = orderForm.Total.Value;
                }

                if (orderForm.AuthorizedPaymentTotal != null)
                {
                    c.AuthorizedPaymentTotal = orderForm.AuthorizedPaymentTotal.Value;
                }

                if (orderForm.CapturedPaymentTotal != null)
                {
                    c.CapturedPaymentTotal = orderForm.CapturedPaymentTotal.Value;
                }

                if (orderForm.StatusObj != null)
                {
                    c.StatusObj = orderForm.StatusObj.Value;
                }

                // The metadata fields are checked only for null, so an empty value here does
                // overwrite the stored one.
                if(orderForm.MetaContentType != null)
                {
                    c.MetaContentType = orderForm.MetaContentType;
                }
                if(orderForm.MetadataContentObjs != null)
                {
                    c.MetadataContentObjs = orderForm.MetadataContentObjs;
                }

                c.ApplicationId = applicationId;

                if (isNew)
                {
                    c.CreateTracking(actorId);
                    c.UpdateTracking(actorId);
                    _dataContext.BaseOrderForms.Add(c);
                }
                else
                {
                    c.UpdateTracking(actorId);
                    _dataContext.BaseOrderForms.Update(c);
                }

                updated.Add(c);
            }

            await _dataContext.SaveChangesAsync();

            return updated;
        }

        public virtual async Task<IEnumerable<BaseOrderFormEntity>> DeleteAsync(Guid applicationId, IEnumerable<Guid> ids, Guid actorId)
        {
            // Only rows of this application whose id is in the list are loaded; unknown ids are
            // skipped without error, and the returned list holds just the rows actually removed.
            var res = await _dataContext.BaseOrderForms.Where(x => x.ApplicationId == applicationId && ids.Contains(x.OrderFormId)).ToListAsync();

            _dataContext.BaseOrderForms.RemoveRange(res);

            await _dataContext.SaveChangesAsync();

            return res;
        }
    }
}
