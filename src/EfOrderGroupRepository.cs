/*
 * Reads and writes orders for one application through an Entity Framework Core context. The
 * filtered list, id-page and entity-page methods all build on BuildQuery, which starts from the
 * application's rows and adds one filter for each field set on the query model. The detail read
 * skips EF and sends a batched SQL text through Dapper on the context's own connection, then maps
 * each result set in the order the SELECTs were written. SaveAsync matches an existing row and
 * either overwrites it or adds a new one. PatchUpdateAsync overwrites only the fields a request
 * supplies and saves the whole batch in one SaveChangesAsync call. Both the list methods and
 * BuildQuery write defaults and normalised dates back into the caller's query model.
 */
namespace GALREVAN.OrderService.Business
{
    using Dapper;
    using GALREVAN.Metadata.Common.Extensions;
    using Microsoft.EntityFrameworkCore;
    using GALREVAN.Framework.Business;
    using GALREVAN.Framework.Common;
    using GALREVAN.Framework.DB.Extensions;
    using GALREVAN.OrderService.Business.Models;
    using GALREVAN.OrderService.DB;
    using GALREVAN.OrderService.Entities;

    /// <summary>
    /// Every public method takes the application id and uses it to filter the order header row, so
    /// a matching id under another application is treated as not found.
    /// </summary>
    public class EfOrderGroupRepository : IOrderGroupRepository
    {
        /// <summary>
        /// All methods share this one context: writes are tracked here and committed by its
        /// SaveChangesAsync, and the detail read borrows its database connection.
        /// </summary>
        private readonly OrderServiceDbContext _dataContext;

        /// <summary>
        /// The table name comes from the EF model mapping, so the raw SQL in BuildQuery follows any
        /// renamed table; FindEntityType gives null when the type is not in the model.
        /// </summary>
        private string BaseOrderTableName
        {
            get
            {
                return _dataContext.Model.FindEntityType(typeof(BaseOrderEntity))?.GetTableName();
            }
        }

        public EfOrderGroupRepository(OrderServiceDbContext dataContext)
        {
            _dataContext = dataContext;
        }

        #region Public Methods

        /// <summary>
        /// The paging fields are written into the caller's model, but the query below is not paged,
        /// so every row that passes the filters comes back. BuildQuery adds no ordering, so the
        /// database decides the row order.
        /// </summary>
        public virtual async Task<IEnumerable<BaseOrderEntity>> ListAllAsync(Guid applicationId, BaseOrderQueryModel queryModel)
        {
            queryModel.CurrentPage = 1;
            queryModel.PageSize = 9999;

            return await this.BuildQuery(applicationId, queryModel).ToListAsync();
        }

        /// <summary>
        /// Missing paging values become page 1 and size 20, and are stored back on the model; for
        /// example, CurrentPage 3 with no PageSize asks for page 3 with 20 ids per page.
        /// </summary>
        public virtual async Task<Pagination<Guid>> GetAllOrderIdsAsync(Guid applicationId, BaseOrderQueryModel queryModel)
        {
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20;
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;
            var query = this.BuildQuery(applicationId, queryModel);
            string sortByStr = string.Empty;
            // With no sort given, the query is already ordered by order number descending and the
            // helper receives an empty sort string. Otherwise the formatted sort string is passed
            // for the helper to apply.
            if (string.IsNullOrWhiteSpace(queryModel.Sort))
            {
                query = query.OrderByDescending(x => x.OrderNumber);
            }
            else
            {
                sortByStr = QueryUtils.FormatSortInput(queryModel.Sort);
            }

            return await query.GetIdsPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sortByStr);
        }

        /// <summary>
        /// Uses the same defaults and filters as GetAllOrderIdsAsync but returns whole entities,
        /// with a different default order.
        /// </summary>
        public virtual async Task<Pagination<BaseOrderEntity>> GetAllAsync(Guid applicationId, BaseOrderQueryModel queryModel)
        {
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20;
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;
            var query = this.BuildQuery(applicationId, queryModel);
            string sortByStr = string.Empty;
            // An empty sort and the literal "-LastModifiedOnDate" both take this branch and order
            // by LastModifiedOnDate, newest first.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                query = query.OrderByDescending(x => x.LastModifiedOnDate);
            }
            else
            {
                sortByStr = QueryUtils.FormatSortInput(queryModel.Sort);
            }

            // sortByStr stays empty whenever the branch above has already ordered the query.
            return await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sortByStr);
        }

        /// <summary>
        /// Defaults to loading the order together with its forms, addresses, line items and
        /// payments.
        /// </summary>
        public virtual async Task<OrderGroupEntity> FindOrderGroupDetailAsync(Guid applicationId, Guid orderId)
        {
            return await this.FindOrderGroupDetailAsync(applicationId, orderId, true);
        }

        /// <summary>
        /// With isGetAllDetail false, only the header result set is queried and the child lists are
        /// left as the new OrderGroupEntity has them.
        /// </summary>
        public virtual async Task<OrderGroupEntity> FindOrderGroupDetailAsync(Guid applicationId, Guid orderId, bool isGetAllDetail)
        {
            var sqlConnection = this._dataContext.Database.GetDbConnection();
            // Only this header SELECT checks ApplicationId. The child SELECTs below filter on
            // OrderId alone, and the table names are written out here rather than taken from the
            // EF model.
            string commandText = " SELECT * FROM BaseOrders WHERE Id=@orderId AND ApplicationId=@applicationId; ";

            if (isGetAllDetail)
            {
                commandText = commandText + " SELECT * FROM BaseOrderForms WHERE OrderId=@orderId; ";
                commandText = commandText + " SELECT * FROM BaseOrderAddresses WHERE OrderId=@orderId; ";
                commandText = commandText + " SELECT * FROM BaseOrderLineItems WHERE OrderId=@orderId; ";
                commandText = commandText + " SELECT * FROM BaseOrderFormPayments WHERE OrderId=@orderId; ";
            }

            // Dapper binds each dictionary key to the parameter of the same name in the batched
            // text, so both ids are sent as parameters and not spliced into the SQL.
            Dictionary<string, object> propDict = new Dictionary<string, object>();
            propDict["@orderId"] = orderId;
            propDict["@applicationId"] = applicationId;
            sqlConnection.OpenConnectionIfNeeded();
            // The reader is disposed on the way out, so it never stays open on the context's connection.
            using var query = await sqlConnection.QueryMultipleAsync(commandText, propDict, null, null, System.Data.CommandType.Text);
            OrderGroupEntity orderGroupEntity = new OrderGroupEntity();
            // An unknown id, or an id under another application, gives a null OrderGroup, which
            // the callers read as not found.
            orderGroupEntity.OrderGroup = await query.ReadFirstOrDefaultAsync<BaseOrderEntity>();
            // The reads must follow the order of the SELECTs appended above: forms, addresses,
            // line items, payments. Reordering either side would map rows onto the wrong entity
            // type.
            if (isGetAllDetail)
            {
                orderGroupEntity.OrderForms = await query.ReadAsync<BaseOrderFormEntity>();
                orderGroupEntity.Addresses = await query.ReadAsync<BaseOrderAddressEntity>();
                orderGroupEntity.LineItems = await query.ReadAsync<BaseOrderLineItemEntity>();
                orderGroupEntity.Payments = await query.ReadAsync<BaseOrderFormPaymentEntity>();
            }

            return orderGroupEntity;
        }

        /// <summary>
        /// All the lookups use AsNoTracking, so a returned entity is detached and later changes to
        /// it reach the database only through an explicit Update, as SaveAsync does.
        /// </summary>
        public virtual async Task<BaseOrderEntity?> FindAsync(Guid applicationId, Guid id)
        {
            return await this._dataContext.BaseOrders.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
        }

        public virtual async Task<BaseOrderEntity?> FindAsync(Guid applicationId, string orderNumber)
        {
            return await this._dataContext.BaseOrders.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.OrderNumber == orderNumber);
        }

        public virtual async Task<BaseOrderEntity?> FindByUserAsync(Guid applicationId, Guid id, string customerId)
        {
            return await this._dataContext.BaseOrders.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id && x.CustomerId == customerId);
        }

        /// <summary>
        /// Select gives a plain Guid, so when no cart matches, FirstOrDefaultAsync yields
        /// Guid.Empty, which comes back as a non-null value.
        /// </summary>
        public virtual async Task<Guid?> FindCartIdByUserAsync(Guid applicationId, string cartType, string customerId)
        {
            return await this._dataContext.BaseOrders.AsNoTracking().Where(x => x.ApplicationId == applicationId && x.Type == cartType && x.CustomerId == customerId).Select(x => x.Id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// An existing row is looked up by order number first and by id second. For example, an
        /// incoming order whose number already exists under another id updates that stored row, and
        /// the row keeps its stored id.
        /// </summary>
        public virtual async Task<BaseOrderEntity> SaveAsync(Guid applicationId, BaseOrderEntity order, Guid actorId)
        {
            BaseOrderEntity existOrder = null;
            if (!string.IsNullOrWhiteSpace(order.OrderNumber))
            {
                existOrder = await this.FindAsync(applicationId, order.OrderNumber);
            }

            if (existOrder == null && order.Id != Guid.Empty)
            {
                existOrder = await this.FindAsync(applicationId, order.Id);
            }

            // Only a brand-new order with no id gets a generated one. An id that is supplied but
            // not found is kept, and the row is inserted under it.
            if (existOrder == null && order.Id == Guid.Empty)
            {
                order.Id = Guid.NewGuid();
            }

            if (existOrder != null)
            {
                // Only the fields listed here are copied onto the stored row. Its Id,
                // ApplicationId, CreatedOnDate and CreatedByUserId stay as loaded.
                existOrder.Name = order.Name;
                existOrder.Type = order.Type;
                existOrder.CustomerId = order.CustomerId;
                existOrder.CustomerName = order.CustomerName;
                existOrder.Description = order.Description;
                existOrder.OrderNumber = order.OrderNumber;
                existOrder.DisplayName = order.DisplayName;
                existOrder.AddressId = order.AddressId;
                existOrder.SupplierAddressId = order.SupplierAddressId;
                existOrder.CustomerAddressId = order.CustomerAddressId;
                existOrder.BillingCurrency = order.BillingCurrency;
                existOrder.StatusEnumObj = order.StatusEnumObj;

                existOrder.OrderFormsTotal = order.OrderFormsTotal;
                existOrder.CustomTermEndDate = order.CustomTermEndDate;
                existOrder.LastPaymentDate = order.LastPaymentDate;
                existOrder.OrderDate = order.OrderDate;

                existOrder.MetaContentType = order.MetaContentType;
                existOrder.MetadataContentObjs = order.MetadataContentObjs;
                existOrder.MetadataObjs = order.MetadataObjs;
                existOrder.LabelsObjs = order.LabelsObjs;
                existOrder.WorkflowState = order.WorkflowState;
                existOrder.IsSync = order.IsSync;
                existOrder.CreatedChannel = order.CreatedChannel;

                existOrder.LastModifiedOnDate = DateTime.UtcNow;
                existOrder.LastModifiedByUserId = actorId;
                // existOrder was loaded untracked, so Update attaches it and marks all columns
                // modified.
                this._dataContext.BaseOrders.Update(existOrder);
            }
            else
            {
                // The caller's object is itself added and returned, so its ApplicationId and audit
                // fields are overwritten in place.
                existOrder = order;
                existOrder.ApplicationId = applicationId;

                // A creation date supplied by the caller is kept; only a missing one is set to the
                // current UTC time.
                if (!existOrder.CreatedOnDate.HasValue)
                {
                    existOrder.CreatedOnDate = DateTime.UtcNow;
                }

                existOrder.CreatedByUserId = actorId;
                existOrder.LastModifiedOnDate = DateTime.UtcNow;
                existOrder.LastModifiedByUserId = actorId;
                this._dataContext.BaseOrders.Add(existOrder);
            }

            await this._dataContext.SaveChangesAsync();

            return existOrder;
        }

        public virtual async Task<BaseOrderEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId)
        {
            // Loaded with tracking, unlike the Find methods, so Remove can act on this instance
            // directly.
            var res = await this._dataContext.BaseOrders.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            // Nothing is found for a missing id or another application's id, and null says so.
            if (res == null) return null;

            this._dataContext.BaseOrders.Remove(res);

            await this._dataContext.SaveChangesAsync();

            return res;
        }

        /// <summary>
        /// The batch method adds exactly one entity per request, so this returns the entity saved
        /// for the single request.
        /// </summary>
        public virtual async Task<BaseOrderEntity> PatchUpdateAsync(Guid applicationId, OrderPatchRequestModel order, Guid actorId)
        {
            return (await this.PatchUpdateAsync(applicationId, new OrderPatchRequestModel[] { order }, actorId)).FirstOrDefault();
        }

        /// <summary>
        /// All requests are staged first and then committed by one SaveChangesAsync at the end. EF
        /// Core runs that call in a single transaction by default, so a failure leaves none of the
        /// batch saved.
        /// </summary>
        public virtual async Task<IEnumerable<BaseOrderEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderPatchRequestModel> orders, Guid actorId)
        {
            var result = new List<BaseOrderEntity>();

            foreach (var order in orders)
            {
                BaseOrderEntity existOrder = null!;
                bool isAdd = false;
                // A request with no id has a new id written onto the request object itself, so the
                // caller can read it afterwards.
                if (order.Id != Guid.Empty)
                {
                    existOrder = await this.FindAsync(applicationId, order.Id);
                }
                else
                {
                    order.Id = Guid.NewGuid();
                }

                // Reached both for requests with a generated id and for supplied ids that do not
                // exist in this application; both cases insert a new row.
                if (existOrder == null)
                {
                    // New rows are mapped from the whole request, then receive the application id
                    // and create tracking. Update tracking below runs for them too.
                    existOrder = order.AutoMap<OrderPatchRequestModel, BaseOrderEntity>();
                    existOrder.ApplicationId = applicationId;
                    existOrder.CreateTracking(actorId);
                    isAdd = true;
                }

                // Runs for new rows as well, right after CreateTracking.
                existOrder.UpdateTracking(actorId);

                // From here on, blank or whitespace strings and null values count as not supplied,
                // so a patch can never clear a field to empty or null.
                if (!string.IsNullOrWhiteSpace(order.Name))
                {
                    existOrder.Name = order.Name;
                }

                if (!string.IsNullOrWhiteSpace(order.DisplayName))
                {
                    existOrder.DisplayName = order.DisplayName;
                }

                if (!string.IsNullOrWhiteSpace(order.Description))
                {
                    existOrder.Description = order.Description;
                }

                if (!string.IsNullOrWhiteSpace(order.SupplierAddressId))
                {
                    existOrder.SupplierAddressId = order.SupplierAddressId;
                }

                if (!string.IsNullOrWhiteSpace(order.CustomerAddressId))
                {
                    existOrder.CustomerAddressId = order.CustomerAddressId;
                }

                if (order.StatusEnumObj != null)
                {
                    // Writes the raw byte column directly, whereas SaveAsync assigns
                    // StatusEnumObj.
                    existOrder.Status = (byte)order.StatusEnumObj.Value;
                }

                if (!string.IsNullOrWhiteSpace(order.WorkflowState))
                {
                    existOrder.WorkflowState = order.WorkflowState;
                }

                if (order.IsSync != null)
                {
                    existOrder.IsSync = order.IsSync;
                }

                if (order.MetadataContentObjs != null)
                {
                    existOrder.MetadataContentObjs = order.MetadataContentObjs;
                }

                if (order.MetadataObjs != null)
                {
                    existOrder.MetadataObjs = order.MetadataObjs;
                }

                if (!string.IsNullOrWhiteSpace(order.CustomerName))
                {
                    existOrder.CustomerName = order.CustomerName;
                }

                // Found rows come back untracked from FindAsync, so they need Update to be
                // attached; new rows need Add.
                if (isAdd)
                {
                    this._dataContext.BaseOrders.Add(existOrder);
                }
                else
                {
                    this._dataContext.BaseOrders.Update(existOrder);
                }

                result.Add(existOrder);
            }

            await this._dataContext.SaveChangesAsync();

            return result;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Each filter is joined with AND. Filters whose model field is null or empty are skipped,
        /// so an empty model returns every order of the application.
        /// </summary>
        private IQueryable<BaseOrderEntity> BuildQuery(Guid applicationId, BaseOrderQueryModel queryModel)
        {
            IQueryable<BaseOrderEntity> query;

            // Metadata filters cannot be written in LINQ here, so this branch builds SQL text from
            // BuildMetadataQuery. The LINQ filters below are then composed over that raw SQL as a
            // subquery.
            if (queryModel.MetaDataQueries != null && queryModel.MetaDataQueries.Count > 0)
            {
                var param = new Dictionary<string, object>();
                var filterMetaData = queryModel.BuildMetadataQuery<BaseOrderEntity>(param);
                string sql = $@"SELECT * FROM dbo.{BaseOrderTableName} WHERE [ApplicationId]=@ApplicationId ";
                // TryAdd keeps a value already placed under this key by the metadata builder; the
                // application id is sent as a string parameter.
                param.TryAdd("@ApplicationId", applicationId.ToString());
                if (!string.IsNullOrEmpty(filterMetaData))
                {
                    sql += $@" AND {filterMetaData}";
                }

                var parameters = param.ConvertToSqlParameters();
                query = this._dataContext.BaseOrders.FromSqlRaw(sql, parameters);
            }
            else
            {
                query = this._dataContext.BaseOrders.Where(x => x.ApplicationId == applicationId);
            }

            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                // PredicateBuilder.New starts as false, so each Or widens it. Two terms A and B
                // match rows where any of the four columns contains A or any of them contains B.
                var predicate = LinqKit.PredicateBuilder.New<BaseOrderEntity>();
                foreach (var search in queryModel.ListTextSearch)
                {
                    predicate = predicate.Or(q => q.OrderNumber.Contains(search)
                                    || q.Name.Contains(search)
                                    || q.CustomerName.Contains(search)
                                    || q.CustomerId.Contains(search) );
                }

                query = query.Where(predicate);
            }

            // The full-text term is ANDed with the list search above, so a row must satisfy both
            // when both are given.
            if (!string.IsNullOrWhiteSpace(queryModel.FullTextSearch))
            {
                query = query.Where(x => x.OrderNumber.Contains(queryModel.FullTextSearch)
                                    || x.Name.Contains(queryModel.FullTextSearch)
                                    || x.CustomerName.Contains(queryModel.FullTextSearch)
                                    || x.CustomerId.Contains(queryModel.FullTextSearch));
            }

            if (queryModel.StatusEnumObj.HasValue)
            {
                var status = (byte)queryModel.StatusEnumObj.Value;
                query = query.Where(x => x.Status == status);
            }

            if (queryModel.IsSync.HasValue)
            {
                // A false filter also matches rows whose IsSync is null; a true filter matches
                // only rows stored as true.
                query = query.Where(x => (x.IsSync == queryModel.IsSync) || ((queryModel.IsSync == false) && (x.IsSync == null)));
            }

            if (queryModel.OrderFormsTotal.HasValue)
            {
                query = query.Where(x => x.OrderFormsTotal == queryModel.OrderFormsTotal);
            }

            // The From bound is moved to midnight of its day and stored back on the query model. A
            // later call with the same model therefore sees the already-normalised value and gives
            // the same result.
            if (queryModel.CreateOnDateFrom.HasValue)
            {
                queryModel.CreateOnDateFrom = new DateTime(queryModel.CreateOnDateFrom.Value.Year, queryModel.CreateOnDateFrom.Value.Month, queryModel.CreateOnDateFrom.Value.Day,
                    0, 0, 0);

                query = query.Where(x => x.CreatedOnDate >= queryModel.CreateOnDateFrom);
            }

            // The To bound is moved to 23:59:59 of its day, so a value at 14:30 still includes
            // orders created later that afternoon.
            if (queryModel.CreateOnDateTo.HasValue)
            {
                queryModel.CreateOnDateTo = new DateTime(queryModel.CreateOnDateTo.Value.Year, queryModel.CreateOnDateTo.Value.Month, queryModel.CreateOnDateTo.Value.Day,
                    23, 59, 59);

                query = query.Where(x => x.CreatedOnDate <= queryModel.CreateOnDateTo);
            }

            if (queryModel.LastModifiedOnDateFrom.HasValue)
            {
                queryModel.LastModifiedOnDateFrom = new DateTime(queryModel.LastModifiedOnDateFrom.Value.Year,
                    queryModel.LastModifiedOnDateFrom.Value.Month, queryModel.LastModifiedOnDateFrom.Value.Day,
                    0, 0, 0);

                query = query.Where(x => x.LastModifiedOnDate >= queryModel.LastModifiedOnDateFrom);
            }

            if (queryModel.LastModifiedOnDateTo.HasValue)
            {
                queryModel.LastModifiedOnDateTo = new DateTime(queryModel.LastModifiedOnDateTo.Value.Year, queryModel.LastModifiedOnDateTo.Value.Month,
                    queryModel.LastModifiedOnDateTo.Value.Day,
                    23, 59, 59);

                query = query.Where(x => x.LastModifiedOnDate <= queryModel.LastModifiedOnDateTo);
            }

            if (queryModel.CustomTermEndDateFrom.HasValue)
            {
                queryModel.CustomTermEndDateFrom = new DateTime(queryModel.CustomTermEndDateFrom.Value.Year, queryModel.CustomTermEndDateFrom.Value.Month,
                    queryModel.CustomTermEndDateFrom.Value.Day,
                    0, 0, 0);

                query = query.Where(x => x.CustomTermEndDate >= queryModel.CustomTermEndDateFrom);
            }

            if (queryModel.CustomTermEndDateTo.HasValue)
            {
                queryModel.CustomTermEndDateTo = new DateTime(queryModel.CustomTermEndDateTo.Value.Year, queryModel.CustomTermEndDateTo.Value.Month,
                    queryModel.CustomTermEndDateTo.Value.Day,
                    23, 59, 59);

                query = query.Where(x => x.CustomTermEndDate <= queryModel.CustomTermEndDateTo);
            }

            // These filters compare only date parts inside the query, and rows with no payment
            // date never match either bound.
            if (queryModel.LastPaymentDateFrom.HasValue)
            {
                query = query.Where(x => x.LastPaymentDate.HasValue && x.LastPaymentDate.Value.Date >= queryModel.LastPaymentDateFrom.Value.Date);
            }

            if (queryModel.LastPaymentDateTo.HasValue)
            {
                query = query.Where(x => x.LastPaymentDate.HasValue && x.LastPaymentDate.Value.Date <= queryModel.LastPaymentDateTo.Value.Date);
            }

            // The order-date filters can be combined; for example, a given OrderDate together with
            // an OrderDateFrom after it returns nothing.
            if (queryModel.OrderDate.HasValue)
            {
                query = query.Where(x => x.OrderDate.HasValue && x.OrderDate.Value.Date == queryModel.OrderDate.Value.Date);
            }

            if (queryModel.OrderDateFrom.HasValue)
            {
                query = query.Where(x => x.OrderDate.HasValue && x.OrderDate.Value.Date >= queryModel.OrderDateFrom.Value.Date);
            }

            if (queryModel.OrderDateTo.HasValue)
            {
                query = query.Where(x => x.OrderDate.HasValue && x.OrderDate.Value.Date <= queryModel.OrderDateTo.Value.Date);
            }

            // Only the year and month of OrderDateMonth are used, so any day within that month
            // selects the whole month.
            if (queryModel.OrderDateMonth.HasValue)
            {
                query = query.Where(x => x.OrderDate.HasValue && x.OrderDate.Value.Year == queryModel.OrderDateMonth.Value.Year
                                    && x.OrderDate.Value.Month == queryModel.OrderDateMonth.Value.Month);
            }

            // Contains over the list becomes a membership test against the WorkflowState column.
            if (queryModel.WorkflowStates != null && queryModel.WorkflowStates.Any())
            {
                query = query.Where(x => queryModel.WorkflowStates.Contains(x.WorkflowState));
            }

            if (queryModel.CreatedByUserId != null)
            {
                query = query.Where(x => x.CreatedByUserId == queryModel.CreatedByUserId.Value);
            }

            if (queryModel.LastModifiedByUserId != null)
            {
                query = query.Where(x => x.LastModifiedByUserId == queryModel.LastModifiedByUserId.Value);
            }

            // Both sides are lower-cased, so the customer id match ignores case, while Type below
            // is compared as given.
            if (!string.IsNullOrWhiteSpace(queryModel.CustomerId))
            {
                query = query.Where(x => x.CustomerId.ToLower() == queryModel.CustomerId.ToLower());
            }

            if (!string.IsNullOrWhiteSpace(queryModel.Type))
            {
                query = query.Where(x => x.Type == queryModel.Type);
            }

            // Limits results to the listed ids, on top of every other filter.
            if (queryModel.ListId != null && queryModel.ListId.Any())
            {
                query = query.Where(x => queryModel.ListId.Contains(x.Id));
            }

            // Like CustomerId, the channel is compared after lower-casing both sides.
            if (!string.IsNullOrWhiteSpace(queryModel.CreatedChannel))
            {
                query = query.Where(x => x.CreatedChannel.ToLower() == queryModel.CreatedChannel.ToLower());
            }

            return query;
        }

        #endregion Private Methods
    }
}
