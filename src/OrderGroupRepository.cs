/*
 * Reads and writes order groups for one application through an Entity Framework context, with
 * Dapper used for the multi-table detail read. Listing goes through BuildQuery, which, when
 * metadata filters are present, starts from raw SQL built by BuildSearchQuery, BuildMetaDataQuery
 * and BuildMetaDataQueryItem. It then adds date, text, status, sync, workflow, customer and type
 * filters in LINQ before paging. FindOrderGroupDetailAsync loads an order with its forms,
 * addresses, line items and payments in one batch and assembles them through the injected
 * factories. SaveAsync, DeleteAsync and PatchUpdateAsync change BaseOrders rows and commit each
 * call with one SaveChangesAsync on the shared context.
 */
using Dapper;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using GALREVAN.OrderService.DB;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using GALREVAN.OrderService.Entities;
using GALREVAN.Metadata.Models.Query;
using System.Data;
using System.Data.Common;

namespace GALREVAN.OrderService.Business
{
    public class OrderGroupRepository : IOrderGroupRepository
    {
        #region Properties

        /// <summary>
        /// SaveAsync, DeleteAsync and PatchUpdateAsync commit through this context, and
        /// FindOrderGroupDetailAsync borrows its database connection for Dapper.
        /// </summary>
        private readonly OrderServiceDbContext _dataContext;
        /// <summary>
        /// These factories turn the entity rows read in FindOrderGroupDetailAsync into OrderGroup,
        /// OrderForm, OrderAddress, OrderLineItem and OrderPayment objects.
        /// </summary>
        private readonly IOrderGroupFactory _orderGroupFactory;
        private readonly IOrderFormFactory _orderFormFactory;
        private readonly IOrderAddressFactory _orderAddressFactory;
        private readonly IOrderLineItemFactory _orderLineItemFactory;
        private readonly IOrderPaymentFactory _orderPaymentFactory;

        public OrderGroupRepository(OrderServiceDbContext dataContext,
            IOrderGroupFactory orderGroupFactory,
            IOrderFormFactory orderFormFactory,
            IOrderAddressFactory orderAddressFactory,
            IOrderLineItemFactory orderLineItemFactory,
            IOrderPaymentFactory orderPaymentFactory)
        {
            _dataContext = dataContext;
            _orderGroupFactory = orderGroupFactory;
            _orderFormFactory = orderFormFactory;
            _orderAddressFactory = orderAddressFactory;
            _orderLineItemFactory = orderLineItemFactory;
            _orderPaymentFactory = orderPaymentFactory;
        }

        #endregion Properties

        #region search

        /// <summary>
        /// Builds one boolean SQL clause for a single MetadataFilterQuery. The index is the item's
        /// position in the outer list and goes into every parameter name, so several items can
        /// share one command without name clashes.
        /// </summary>
        public RawSQLModel BuildMetaDataQueryItem(MetadataFilterQuery queryModel, int index)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            string metadataquery = "";
            int filterindex = 0;
            foreach (MetadataFilterObject filter in queryModel.Filters)
            {
                if (filterindex > 0)
                {
                    // Everything built so far is put in parentheses and followed by OR, so
                    // separate filters are always ORed. The new filter's compares follow without
                    // parentheses, and SQL precedence still groups them when they are joined by
                    // AND.
                    metadataquery = " ( " + metadataquery + " ) OR ";
                }
                int ifilter = 0;
                for (int i = 0; i < filter.Compare.Count; i++)
                {
                    switch (filter.Compare[i].DataType.ToUpper())
                    {
                        case "DATE":  //DATE   
                            // Each compare adds two parameters named from item, filter and compare
                            // position. For example, item 0, filter 1, compare 2 gives
                            // @FieldName_0_1_2 and @FieldValue_0_1_2. The field name is added
                            // again for every compare.
                            parms.Add(new SqlParameter($"@FieldName_{index}_{filterindex}_{i}", filter.FieldName));
                            // Stored values go through TRY_CONVERT, so a stored value that is not
                            // a date becomes NULL and simply fails to match. The filter value is
                            // converted in C#, and a value Convert cannot read throws before any
                            // SQL runs.
                            parms.Add(new SqlParameter($"@FieldValue_{index}_{filterindex}_{i}", Convert.ToDateTime(filter.Compare[i].FieldValues)));
                            metadataquery += $" ( FieldName = @FieldName_{index}_{filterindex}_{i} and TRY_CONVERT(datetime,FieldValues) {GetFieldOperator(filter.Compare[i].FieldOperator)} @FieldValue_{index}_{filterindex}_{i} ) ";
                            break;
                        case "NUMBER":  //NUMBER
                            parms.Add(new SqlParameter($"@FieldName_{index}_{filterindex}_{i}", filter.FieldName));
                            // This works like the DATE case but with integers, so a stored "12"
                            // compared GT against 9 matches numerically.
                            parms.Add(new SqlParameter($"@FieldValue_{index}_{filterindex}_{i}", Convert.ToInt32(filter.Compare[i].FieldValues)));
                            metadataquery += $" ( FieldName = @FieldName_{index}_{filterindex}_{i} and TRY_CONVERT(int,FieldValues) {GetFieldOperator(filter.Compare[i].FieldOperator)} @FieldValue_{index}_{filterindex}_{i} ) ";
                            break;
                        case "TEXT":  //TEXT
                            parms.Add(new SqlParameter($"@FieldName_{index}_{filterindex}_{i}", filter.FieldName));
                            parms.Add(new SqlParameter($"@FieldValue_{index}_{filterindex}_{i}", filter.Compare[i].FieldValues));
                            // TEXT compares the raw strings, so GT or LE follow string order, not
                            // numeric order.
                            metadataquery += $" ( FieldName = @FieldName_{index}_{filterindex}_{i} and FieldValues {GetFieldOperator(filter.Compare[i].FieldOperator)} @FieldValue_{index}_{filterindex}_{i} ) ";
                            break;
                        case "LIST":  //LIST
                            // The parameter values are wrapped in % and matched with LIKE, so a
                            // stored list matches when it contains the value.
                            parms.Add(new SqlParameter($"@FieldName_{index}_{filterindex}_{i}", filter.FieldName));
                            parms.Add(new SqlParameter($"@FieldValue_{index}_{filterindex}_{i}", "%" + filter.Compare[i].FieldValues + "%"));
                            metadataquery += $" ( FieldName = @FieldName_{index}_{filterindex}_{i} and FieldValues LIKE @FieldValue_{index}_{filterindex}_{i} ) ";
                            break;
                        default:
                            // Unrecognised data types are handled exactly like TEXT.
                            parms.Add(new SqlParameter($"@FieldName_{index}_{filterindex}_{i}", filter.FieldName));
                            parms.Add(new SqlParameter($"@FieldValue_{index}_{filterindex}_{i}", filter.Compare[i].FieldValues));
                            metadataquery += $"(FieldName = @FieldName_{index}_{filterindex}_{i} and FieldValues {GetFieldOperator(filter.Compare[i].FieldOperator)} @FieldValue_{index}_{filterindex}_{i} ) ";
                            break;
                    }
                    ifilter++;
                    // Within one filter, compares are joined by AND only when LinkCombineOperators
                    // equals "AND" ignoring case, and by OR otherwise. Nothing is added after the
                    // last compare.
                    if (ifilter < filter.Compare.Count)
                        metadataquery += " " + (string.Equals(filter.LinkCombineOperators, "AND", StringComparison.OrdinalIgnoreCase) ? "AND" : "OR") + " ";
                }
                filterindex++;
            }
            // This sets the threshold for the COUNT below. Under "AND" with three filters it is
            // "3"; anything else gives "1", including lowercase "and", since this comparison is
            // exact.
            parms.Add(new SqlParameter($"@GroupCheck_{index}", queryModel.LinkCombineOperators == "AND" ? queryModel.Filters.Count.ToString() : "1"));

            // OPENJSON reads the row's Metadata column as objects with FieldName and FieldValues.
            // COUNT(*) counts the objects that satisfy the clause, and the row passes when the
            // count reaches the threshold. So with two filters under AND, a row needs at least two
            // matching entries.
            string query = $@"
                (SELECT COUNT(*) from OPENJSON(Metadata) WITH (
                    FieldName nvarchar(100) '$.FieldName',
                    FieldValues nvarchar(100) '$.FieldValues'
                ) WHERE {metadataquery}
                ) >= @GroupCheck_{index}";

            return new RawSQLModel
            {
                SqlClause = query,
                Parameters = parms
            };

        }

        /// <summary>
        /// Combines the items in list order. Each item gets its position as index, and all
        /// parameters are gathered into one list so a single command can carry the whole clause.
        /// </summary>
        public RawSQLModel BuildMetaDataQuery(List<MetadataFilterQuery> metadataFilter)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            string metadataquery = "";
            int index = 0;
            foreach (MetadataFilterQuery query in metadataFilter)
            {
                RawSQLModel metaDataQuery = BuildMetaDataQueryItem(query, index);
                // Earlier item clauses are wrapped in parentheses and joined to the next one by its
                // CombineOperators, AND unless it is "OR"; an empty list yields an empty WHERE.
                if (index > 0)
                {
                    metadataquery = " ( " + metadataquery + " ) " + (string.Equals(query.CombineOperators, "OR", StringComparison.OrdinalIgnoreCase) ? "OR" : "AND") + " ";
                }
                metadataquery += metaDataQuery.SqlClause;
                parms.AddRange(metaDataQuery.Parameters);
                index++;
            }

            return new RawSQLModel
            {
                SqlClause = metadataquery,
                Parameters = parms
            };

        }

        /// <summary>
        /// Wraps the metadata clause in a SELECT over dbo.BaseOrders. BuildQuery composes further
        /// LINQ filters on top of it through FromSqlRaw, which uses this SELECT as a subquery.
        /// BuildQuery calls it only when MetaDataQueries is non-empty.
        /// </summary>
        public RawSQLModel BuildSearchQuery(BaseOrderQueryModel queryModel)
        {
            RawSQLModel searchdata = BuildMetaDataQuery(queryModel.MetaDataQueries);
            string query = @$"SELECT * from dbo.BaseOrders bo
                            where { searchdata.SqlClause}";

            return new RawSQLModel
            {
                SqlClause = query,
                Parameters = searchdata.Parameters
            };
        }

        #endregion

        #region Search APIs
        /// <summary>
        /// Get all order identifiers in the system. This function would only apply for System function
        /// </summary>
        /// <returns>A paged list of order identifiers</returns>
        public virtual async Task<Pagination<Guid>> GetAllOrderIdsAsync(Guid applicationId, BaseOrderQueryModel queryModel)
        {
            // Set default pagination
            queryModel.PageSize = queryModel.PageSize ?? 20;
            // The defaults are written back into queryModel itself, so the caller's object holds
            // 20 and 1 after the call.
            queryModel.CurrentPage = queryModel.CurrentPage ?? 1;

            // Filtering
            var queryableOrders = BuildQuery(applicationId, queryModel);


            // Sorting
            string rawSort = string.Empty;
            // With no sort given, the LINQ query orders by OrderNumber descending and rawSort
            // stays empty. Otherwise no LINQ order is applied, and the formatted sort string is
            // handed to the paging extension.
            if (string.IsNullOrWhiteSpace(queryModel.Sort))
            {
                queryableOrders = queryableOrders.OrderByDescending(x => x.OrderNumber);
            }
            else
            {
                rawSort = QueryUtils.FormatSortInput(queryModel.Sort);
            }

            // Only the order Ids of the requested page come back, not the full entities.
            return await queryableOrders.GetIdsPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value,
                rawSort);
        }

        /// <summary>
        /// Get all orders in the system. This function would only apply for System function
        /// </summary>
        /// <returns>A list of BaseOrderEntity</returns>
        public virtual async Task<Pagination<BaseOrderEntity>> GetAllAsync(Guid applicationId, BaseOrderQueryModel queryModel)
        {
            // Set default pagination
            queryModel.PageSize = queryModel.PageSize ?? 20;
            queryModel.CurrentPage = queryModel.CurrentPage ?? 1;

            // Filtering
            var queryableOrders = BuildQuery(applicationId, queryModel);


            // Sorting
            string rawSort = string.Empty;
            // An empty sort, or the exact string "-LastModifiedOnDate", orders by
            // LastModifiedOnDate ascending with no raw sort. Any other value goes through
            // FormatSortInput.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                queryableOrders = queryableOrders.OrderBy(x => x.LastModifiedOnDate);
            }
            else
            {
                rawSort = QueryUtils.FormatSortInput(queryModel.Sort);
            }

            return await queryableOrders.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, rawSort);
        }

        /// <summary>
        /// Find customer's order by its identifier
        /// </summary>
        /// <param name="orderId">The order group identifier to find</param>
        /// <returns>An instance of IOrderGroup</returns>
        public virtual async Task<OrderGroup> FindOrderGroupDetailAsync(Guid applicationId, Guid orderId)
        {
            // This is the context's own connection; the using below disposes only the Dapper grid
            // reader. The five statements go to the database in one batch, and the result sets
            // come back in that order.
            DbConnection dbConnection = _dataContext.Database.GetDbConnection();
            // Every child statement repeats this EXISTS guard, so forms, addresses, items and
            // payments of an order in another application come back empty.
            string orderInApplication = " EXISTS (SELECT 1 FROM BaseOrders WHERE Id=@orderId AND ApplicationId=@applicationId) ";
            string sqlGetOrders = $" SELECT * FROM BaseOrders WHERE Id=@orderId AND ApplicationId=@applicationId; ";
            sqlGetOrders += $" SELECT * FROM BaseOrderForms WHERE OrderId=@orderId AND {orderInApplication}; ";
            sqlGetOrders += $" SELECT * FROM BaseOrderAddresses WHERE OrderId=@orderId AND {orderInApplication}; ";
            sqlGetOrders += $" SELECT * FROM BaseOrderLineItems WHERE OrderId=@orderId AND {orderInApplication}; ";
            sqlGetOrders += $" SELECT * FROM BaseOrderFormPayments WHERE OrderId=@orderId AND {orderInApplication}; ";


            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["@orderId"] = orderId;
            parameters["@applicationId"] = applicationId;
            dbConnection.OpenConnectionIfNeeded();

            using var query = await dbConnection.QueryMultipleAsync(sqlGetOrders, parameters, default, default, CommandType.Text);

            // An id missing from this application returns null; the result sets must be read in
            // the order they were queried.
            var baseOrderEntity = await query.ReadFirstOrDefaultAsync<BaseOrderEntity>();
            if (baseOrderEntity == null) return null;
            // The early return above leaves the remaining result sets unread; the using
            // declaration still disposes the reader.
            OrderGroup baseOrder = await _orderGroupFactory.MapperOrder(baseOrderEntity);

            var orderFormEntities = await query.ReadAsync<BaseOrderFormEntity>();
            IEnumerable<OrderForm> forms = await _orderFormFactory.ConvertEntityToOrderForm(orderFormEntities);
            IEnumerable<OrderAddress> addresses = await _orderAddressFactory.MapperOrderAddress(await query.ReadAsync<BaseOrderAddressEntity>());
            IEnumerable<OrderLineItem> lineItems = await _orderLineItemFactory.MapperOrderLineItem(await query.ReadAsync<BaseOrderLineItemEntity>());
            IEnumerable<OrderPayment> payments = await _orderPaymentFactory.ConvertEntityToOrderPayment(await query.ReadAsync<BaseOrderFormPaymentEntity>());

            // Addresses are attached to the order itself, while line items and payments are
            // attached per form below.
            baseOrder.AddressEntities = addresses;

            List<OrderForm> _baseOrderForms = new List<OrderForm>();
            // Line items and payments are grouped onto forms by OrderFormId. Rows whose
            // OrderFormId matches no loaded form are attached nowhere. Each form scans the full
            // lists, so the work grows with forms times rows.
            foreach (var form in forms)
            {
                List<OrderLineItem> _lineItems = new List<OrderLineItem>();
                foreach (var lineItem in lineItems.Where(x => x.OrderFormId == form.OrderFormId))
                {
                    _lineItems.Add(lineItem);
                }
                form.LineItemEntities = _lineItems;

                List<OrderPayment> _payments = new List<OrderPayment>();
                foreach (var payment in payments.Where(x => x.OrderFormId == form.OrderFormId))
                {
                    _payments.Add(payment);
                }
                form.PaymentEntities = _payments;

                _baseOrderForms.Add(form);
            }
            baseOrder.OrderFormEntities = _baseOrderForms;

            return baseOrder;
        }

        /// <summary>
        /// Find Order Entity by its identifier
        /// </summary>
        /// <param name="id">The order group identifier to find</param>
        /// <returns>An instance of BaseOrderEntity</returns>
        public virtual async Task<BaseOrderEntity> FindAsync(Guid applicationId, Guid id)
        {
            // The entity is read without tracking, so edits to it are saved only after it is
            // attached again, as SaveAsync does with Update.
            return await _dataContext.BaseOrders.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
        }

        /// <summary>
        /// Find Order Entity by its identifier
        /// </summary>
        /// <param name="orderNumber">The order number to find</param>
        /// <returns>An instance of BaseOrderEntity</returns>
        public virtual async Task<BaseOrderEntity> FindAsync(Guid applicationId, string orderNumber)
        {
            // If several orders in the application share a number, the query sets no order, so
            // which one is returned is not determined.
            return await _dataContext.BaseOrders.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.OrderNumber == orderNumber);
        }

        /// <summary>
        /// Find Cart Id by Customer ID
        /// </summary>
        /// <param name="userId">The customer identifier to find the cart for</param>
        /// <returns>An instance of Guid</returns>
        public virtual async Task<Guid?> FindCartIdByUserAsync(Guid applicationId, string cartType, Guid userId)
        {
            // Selecting a non-nullable Guid makes a missing cart come back as Guid.Empty, not
            // null. CustomerId is compared with Guid.ToString(), which gives the lowercase
            // hyphenated form, so stored ids match only in that form.
            var cartId = await _dataContext.BaseOrders.AsNoTracking()
                .Where(x => x.ApplicationId == applicationId && x.Type == cartType && x.CustomerId == userId.ToString())
                .Select(x => x.Id).FirstOrDefaultAsync();

            return cartId;
        }

        #endregion

        #region CRUD APIs

        /// <summary>
        /// Save NEW or EXIST Order
        /// </summary>
        /// <param name="order">Order entity</param>
        /// <returns>An instance of BaseOrderEntity</returns>
        public virtual async Task<BaseOrderEntity> SaveAsync(Guid applicationId, BaseOrderEntity order, Guid actorId)
        {
            BaseOrderEntity exist = null;

            // Lookup by order number comes first. For example, number "A1" stored under Id X with
            // an incoming Id Y updates row X, and the returned entity keeps Id X.
            if (!string.IsNullOrWhiteSpace(order.OrderNumber))
            {
                exist = await FindAsync(applicationId, order.OrderNumber);
            }

            if (exist == null && order.Id != Guid.Empty)
            {
                exist = await FindAsync(applicationId, order.Id);
            }

            // A new Id is created only when nothing was found and none was supplied. A supplied
            // but unknown Id is inserted as given.
            if (exist == null && order.Id == Guid.Empty)
            {
                order.Id = Guid.NewGuid();
            }

            if (exist != null)
            {
                // Only the fields listed here are copied. The stored Id, ApplicationId,
                // CreatedOnDate and CreatedByUserId are kept.
                exist.Name = order.Name;
                exist.Type = order.Type;
                exist.CustomerId = order.CustomerId;
                exist.CustomerName = order.CustomerName;
                exist.Description = order.Description;
                exist.OrderNumber = order.OrderNumber;
                exist.DisplayName = order.DisplayName;
                exist.AddressId = order.AddressId;
                exist.SupplierAddressId = order.SupplierAddressId;
                exist.CustomerAddressId = order.CustomerAddressId;
                exist.BillingCurrency = order.BillingCurrency;
                exist.StatusEnumObj = order.StatusEnumObj;
                exist.CustomTermEndDate = order.CustomTermEndDate;
                exist.MetaContentType = order.MetaContentType;
                exist.MetadataContentObjs = order.MetadataContentObjs;
                exist.MetadataObjs = order.MetadataObjs;
                exist.LabelsObjs = order.LabelsObjs;
                exist.WorkflowState = order.WorkflowState;
                exist.IsSync = order.IsSync;

                exist.LastModifiedOnDate = DateTime.UtcNow;
                exist.LastModifiedByUserId = actorId;
                // The found entity is untracked, so Update attaches it and marks it modified, and
                // all its columns are written.
                _dataContext.BaseOrders.Update(exist);
            }
            else
            {
                exist = order;
                exist.ApplicationId = applicationId;
                // A creation date supplied by the caller is kept; only a missing one is set to
                // now.
                if (!exist.CreatedOnDate.HasValue)
                {
                    exist.CreatedOnDate = DateTime.UtcNow;
                }
                exist.CreatedByUserId = actorId;
                exist.LastModifiedOnDate = DateTime.UtcNow;
                exist.LastModifiedByUserId = actorId;
                _dataContext.BaseOrders.Add(exist);
            }

            await _dataContext.SaveChangesAsync();

            return exist;
        }

        /// <summary>
        /// Delete order group
        /// </summary>
        /// <param name="id">The order group id to delete</param>
        /// <returns>An instance of BaseOrderEntity</returns>
        public virtual async Task<BaseOrderEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId)
        {
            // This query is tracked, so Remove can mark the loaded entity for deletion directly.
            var res = await _dataContext.BaseOrders.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);

            // FirstOrDefaultAsync returns null when the order is missing or belongs to another
            // application, and null is returned as not found.
            if (res == null) return null;
            _dataContext.BaseOrders.Remove(res);
            await _dataContext.SaveChangesAsync();

            return res;
        }

        /// <summary>
        /// Partial Update order's value
        /// </summary>
        /// <param name="order">The order group object to update</param>
        /// <returns>An instance of BaseOrderEntity</returns>
        public virtual async Task<BaseOrderEntity> PatchUpdateAsync(Guid applicationId, OrderPatchRequestModel order, Guid actorId)
        {
            // Sends the single request through the batch overload and returns its only result.
            return (await PatchUpdateAsync(applicationId, new OrderPatchRequestModel[] { order }, actorId)).FirstOrDefault();
        }

        /// <summary>
        /// Partial Update orders's value
        /// </summary>
        /// <param name="orders">The orders group object to update</param>
        /// <returns>An instance of BaseOrderEntity</returns>
        public virtual async Task<IEnumerable<BaseOrderEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderPatchRequestModel> orders, Guid actorId)
        {
            // Applies each request in order and collects the resulting entities. Every change is
            // only staged on the context until the single commit at the end.
            List<BaseOrderEntity> list = new List<BaseOrderEntity>();

            foreach (var order in orders)
            {
                bool isNew = false;
                BaseOrderEntity exist = null;

                if (order.Id != Guid.Empty)
                {
                    exist = await FindAsync(applicationId, order.Id);
                }
                else
                {
                    // The generated Id is written back onto the request object, so the caller can
                    // read it afterwards.
                    order.Id = Guid.NewGuid();
                }

                if (exist == null)
                {
                    // A request with no Id, or one not found in this application, becomes a new
                    // entity copied from the request by AutoMap. The field checks below still run
                    // on it.
                    exist = order.AutoMap<OrderPatchRequestModel, BaseOrderEntity>();
                    exist.CreateTracking(actorId);
                    isNew = true;
                }

                // UpdateTracking runs for both new and existing entities, after CreateTracking for
                // new ones.
                exist.UpdateTracking(actorId);

                // Blank strings and null values leave fields untouched, so a patch cannot clear a
                // text field to empty.
                if (!string.IsNullOrWhiteSpace(order.Name))
                {
                    exist.Name = order.Name;
                }

                if (!string.IsNullOrWhiteSpace(order.DisplayName))
                {
                    exist.DisplayName = order.DisplayName;
                }

                if (!string.IsNullOrWhiteSpace(order.Description))
                {
                    exist.Description = order.Description;
                }

                if (!string.IsNullOrWhiteSpace(order.SupplierAddressId))
                {
                    exist.SupplierAddressId = order.SupplierAddressId;
                }

                if (!string.IsNullOrWhiteSpace(order.CustomerAddressId))
                {
                    exist.CustomerAddressId = order.CustomerAddressId;
                }

                if (order.StatusEnumObj != null)
                {
                    // The status enum is stored in the entity's Status field as a byte.
                    exist.Status = (byte)order.StatusEnumObj;
                }

                if (!string.IsNullOrWhiteSpace(order.WorkflowState))
                {
                    exist.WorkflowState = order.WorkflowState;
                }

                if (order.IsSync != null)
                {
                    exist.IsSync = order.IsSync;
                }

                if (order.MetadataContentObjs != null)
                {
                    exist.MetadataContentObjs = order.MetadataContentObjs;
                }

                if (order.MetadataObjs != null)
                {
                    exist.MetadataObjs = order.MetadataObjs;
                }

                if (isNew)
                {
                    _dataContext.BaseOrders.Add(exist);
                }
                else
                {
                    _dataContext.BaseOrders.Update(exist);
                }

                list.Add(exist);
            }
            // One SaveChangesAsync commits every add and update in the batch together, so if it
            // throws none of them is saved.
            await _dataContext.SaveChangesAsync();

            return list;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Maps operator codes case-insensitively to SQL comparison operators; unknown codes give
        /// "=" and a null code throws at ToUpper. Only these fixed strings are inserted into the
        /// SQL text.
        /// </summary>
        private string GetFieldOperator(string fieldOperator)
        {
            switch (fieldOperator.ToUpper())
            {
                case "GE"://Greater than Equal		
                    return ">=";
                case "LE"://less than Equal				
                    return "<=";
                case "EQ"://Equal						
                    return "=";
                case "NQE"://Not Equal					
                    return "<>";
                case "LT"://Less than					
                    return "<";
                case "GT"://Greater than				
                    return ">";
                default:
                    return "=";
            }

        }

        /// <summary>
        /// Builds the filtered, unpaged query for the listing methods. Each condition below is
        /// ANDed onto the base query, which is either the metadata raw SQL or the plain table,
        /// always restricted to applicationId.
        /// </summary>
        private IQueryable<BaseOrderEntity> BuildQuery(Guid applicationId, BaseOrderQueryModel queryModel)
        {

            IQueryable<BaseOrderEntity> queryableOrders;

            if (queryModel.MetaDataQueries != null && queryModel.MetaDataQueries.Any())
            {
                RawSQLModel sqlRaw = BuildSearchQuery(queryModel);
                // The application filter is composed on top of the raw SQL, so the metadata clause
                // itself is not limited to one application.
                queryableOrders = _dataContext.BaseOrders.FromSqlRaw(sqlRaw.SqlClause ?? "", sqlRaw.Parameters.ToArray()).Where(x => x.ApplicationId == applicationId);
            }
            else
            {
                queryableOrders = _dataContext.BaseOrders.Where(x => x.ApplicationId == applicationId);
            }

            // From date
            if (queryModel.CreateOnDateFrom.HasValue)
            {
                // A From value of 14:30 on some day becomes 00:00:00 that day, and To becomes
                // 23:59:59, so whole days are included. Both values are also written back into
                // queryModel.
                queryModel.CreateOnDateFrom = new DateTime(queryModel.CreateOnDateFrom.Value.Year,
                    queryModel.CreateOnDateFrom.Value.Month, queryModel.CreateOnDateFrom.Value.Day, 0, 0, 0);

                queryableOrders = queryableOrders.Where(x => x.CreatedOnDate >= queryModel.CreateOnDateFrom);
            }

            // To date
            if (queryModel.CreateOnDateTo.HasValue)
            {
                queryModel.CreateOnDateTo = new DateTime(queryModel.CreateOnDateTo.Value.Year,
                    queryModel.CreateOnDateTo.Value.Month, queryModel.CreateOnDateTo.Value.Day, 23, 59, 59);

                queryableOrders = queryableOrders.Where(x => x.CreatedOnDate <= queryModel.CreateOnDateTo);
            }

            // list search text
            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {

                // Each search term is ORed in, so an order matches when any term appears in its
                // number, name or customer name. The combined predicate is then ANDed with the
                // other filters.
                ExpressionStarter<BaseOrderEntity> predicate = PredicateBuilder.New<BaseOrderEntity>();
                foreach (string searchText in queryModel.ListTextSearch)
                {
                    predicate = predicate.Or(q => q.OrderNumber.Contains(searchText) || q.Name.Contains(searchText) || q.CustomerName.Contains(searchText));
                }
                queryableOrders = queryableOrders.Where(predicate);
            }


            // FullTextSearch - Searching
            if (!string.IsNullOrWhiteSpace(queryModel.FullTextSearch))
            {
                // FullTextSearch is ANDed with the list search, so both must match when both are
                // given.
                queryableOrders = queryableOrders.Where(x => x.OrderNumber.Contains(queryModel.FullTextSearch) || x.Name.Contains(queryModel.FullTextSearch) || x.CustomerName.Contains(queryModel.FullTextSearch));
            }

            if (queryModel.StatusEnumObj != null)
            {
                queryableOrders = queryableOrders.Where(x => x.Status == (int)queryModel.StatusEnumObj.Value);
            }

            if (queryModel.IsSync != null)
            {
                // Filtering for false also matches orders whose IsSync is null.
                queryableOrders = queryableOrders.Where(x => x.IsSync == queryModel.IsSync || (queryModel.IsSync == false && x.IsSync == null));
            }

            if (queryModel.WorkflowStates != null && queryModel.WorkflowStates.Any())
            {
                // The list of workflow states is translated to an IN condition on WorkflowState.
                queryableOrders = queryableOrders.Where(x => queryModel.WorkflowStates.Contains(x.WorkflowState));
            }

            if (!string.IsNullOrWhiteSpace(queryModel.CustomerId))
            {
                // Lowercasing both sides makes the customer match case-insensitive; Type below is
                // compared exactly.
                queryableOrders = queryableOrders.Where(x => x.CustomerId.ToLower() == queryModel.CustomerId.ToLower());
            }

            if (!string.IsNullOrWhiteSpace(queryModel.Type))
            {
                queryableOrders = queryableOrders.Where(x => x.Type == queryModel.Type);
            }

            return queryableOrders;
        }
        #endregion
    }
}
