/*
 * Reads and writes order-form rows of the BaseOrderForms table with hand-written SQL run through
 * Dapper, overriding the inherited Entity Framework repository methods while borrowing the
 * DbContext's own connection. Each lookup builds a parameter dictionary, calls
 * OpenConnectionIfNeeded on the connection, and maps the first result set onto BaseOrderFormEntity
 * by column name. Every query filters on the application id, so rows of another application are
 * not returned. SaveAsync takes the given forms one by one, uses the id-based FindAsync to choose
 * between UPDATE and INSERT, and returns only the entities whose statement changed exactly one
 * row.
 */
namespace GALREVAN.OrderService.Business {

    using Dapper;
    using Microsoft.EntityFrameworkCore;
    using GALREVAN.Framework.Cache;
    using GALREVAN.Framework.DB.Extensions;
    using GALREVAN.OrderService.DB;
    using GALREVAN.OrderService.Entities;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Threading.Tasks;

    /// <summary>
    /// Keeps the base class's interface and constructor arguments, so it can be registered in place
    /// of the EF repository while the overrides below go straight to SQL.
    /// </summary>
    public class DapperOrderFormRepository : EfOrderFormRepository, IOrderFormRepository {
        #region Const Fields

        private const string CachePrefix = "BaseOrderForm-";

        #endregion Const Fields

        #region Read-Only Fields

        /// <summary>
        /// Used only to reach the underlying DbConnection; that connection belongs to the context,
        /// so no method here closes or disposes it.
        /// </summary>
        private readonly OrderServiceDbContext _dataContext;
        private readonly ICacheService _cacheService;

        #endregion Read-Only Fields

        #region Constructors

        /// <summary>
        /// The same context and cache service are handed to the base class, so both repositories
        /// work against one connection.
        /// </summary>
        public DapperOrderFormRepository(OrderServiceDbContext dataContext, ICacheService cacheService) : base(dataContext, cacheService) {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns every form of one order inside one application; when nothing matches, the result
        /// is an empty sequence rather than null.
        /// </summary>
        public override async Task<IEnumerable<BaseOrderFormEntity>> GetByOrderAsync(Guid applicationId, Guid orderId) {
            var connection = _dataContext.Database.GetDbConnection();

            #region SQL Statements

            // SELECT * lets Dapper fill properties whose names match the column names; columns
            // with no matching property are skipped.
            var sql = " SELECT * FROM BaseOrderForms WHERE ApplicationId=@appId AND OrderId=@orderId; ";

            #endregion SQL Statements

            #region SQL Parameters

            var parameters = new Dictionary<string, Object>();
            parameters["@appId"] = applicationId;
            parameters["@orderId"] = orderId;

            #endregion SQL Parameters

            // Connection is open
            connection.OpenConnectionIfNeeded();

            // Dapper query multiple
            return await (
                await connection.QueryMultipleAsync(
                    sql: sql,
                    param: parameters,
                    commandType: CommandType.Text
                    )).ReadAsync<BaseOrderFormEntity>();
        }

        /// <summary>
        /// Looks a form up by its own id, still limited to the application, and yields null when no
        /// row matches; SaveAsync relies on this null to decide on an INSERT.
        /// </summary>
        public override async Task<BaseOrderFormEntity> FindAsync(Guid applicationId, Guid orderFormId) {
            var connection = _dataContext.Database.GetDbConnection();

            #region SQL Statements

            var sql = " SELECT * FROM BaseOrderForms WHERE ApplicationId=@appId AND OrderFormId=@orderFormId; ";

            #endregion SQL Statements

            // Connection is open
            connection.OpenConnectionIfNeeded();

            #region SQL Parameters

            var parameters = new Dictionary<string, Object>();
            parameters["@appId"] = applicationId;
            parameters["@orderFormId"] = orderFormId;

            #endregion SQL Parameters

            // Dapper query multiple
            return await (
                await connection.QueryMultipleAsync(
                    sql: sql,
                    param: parameters,
                    commandType: CommandType.Text
                    )).ReadFirstOrDefaultAsync<BaseOrderFormEntity>();
        }

        /// <summary>
        /// With no ORDER BY, if two forms of the order share a number, which one comes back first
        /// is up to the database.
        /// </summary>
        public override async Task<BaseOrderFormEntity> FindAsync(Guid applicationId, Guid orderId, String orderNumber) {
            var connection = _dataContext.Database.GetDbConnection();

            #region SQL Statements

            var sql = " SELECT * FROM BaseOrderForms WHERE ApplicationId=@appId AND OrderId=@orderId AND OrderNumber=@orderNumber; ";

            #endregion SQL Statements

            // Connection is open
            connection.OpenConnectionIfNeeded();

            #region SQL Parameters

            var parameters = new Dictionary<string, Object>();
            parameters["@appId"] = applicationId;
            parameters["@orderId"] = orderId;
            parameters["@orderNumber"] = orderNumber;

            #endregion SQL Parameters

            // Dapper query multiple
            return await (
                await connection.QueryMultipleAsync(
                    sql: sql,
                    param: parameters,
                    commandType: CommandType.Text
                    )).ReadFirstOrDefaultAsync<BaseOrderFormEntity>();
        }

        /// <summary>
        /// Matches on the Name column; as in the other finders, only the first matching row is read
        /// and null means no match.
        /// </summary>
        public override async Task<BaseOrderFormEntity> FindByNameAsync(Guid applicationId, Guid orderId, String orderFormName) {
            var connection = _dataContext.Database.GetDbConnection();

            #region SQL Statements

            var sql = " SELECT * FROM BaseOrderForms WHERE ApplicationId=@appId AND OrderId=@orderId AND Name=@name; ";

            #endregion SQL Statements

            #region SQL Parameters

            var parameters = new Dictionary<string, Object>();
            parameters["@appId"] = applicationId;
            parameters["@orderId"] = orderId;
            parameters["@name"] = orderFormName;

            #endregion SQL Parameters

            // Connection is open
            connection.OpenConnectionIfNeeded();

            // Dapper query multiple
            return await (
                await connection.QueryMultipleAsync(
                    sql: sql,
                    param: parameters,
                    commandType: CommandType.Text
                    )).ReadFirstOrDefaultAsync<BaseOrderFormEntity>();
        }

        /// <summary>
        /// Matches on the Type column, with the same first-row-or-null result as FindByNameAsync.
        /// </summary>
        public override async Task<BaseOrderFormEntity> FindByTypeAsync(Guid applicationId, Guid orderId, String orderFormType) {
            var connection = _dataContext.Database.GetDbConnection();

            #region SQL Statements

            var sql = " SELECT * FROM BaseOrderForms WHERE ApplicationId=@appId AND OrderId=@orderId AND Type=@type; ";

            #endregion SQL Statements

            #region SQL Parameters

            var parameters = new Dictionary<string, Object>();
            parameters["@appId"] = applicationId;
            parameters["@orderId"] = orderId;
            parameters["@type"] = orderFormType;

            #endregion SQL Parameters

            // Connection is open
            connection.OpenConnectionIfNeeded();

            // Dapper query multiple
            return await (
                await connection.QueryMultipleAsync(
                    sql: sql,
                    param: parameters,
                    commandType: CommandType.Text
                    )).ReadFirstOrDefaultAsync<BaseOrderFormEntity>();
        }

        /// <summary>
        /// Unlike the two-argument FindAsync, this also requires the form to belong to the given
        /// order, so an id from another order yields null.
        /// </summary>
        public override async Task<BaseOrderFormEntity> FindByOrderAsync(Guid applicationId, Guid orderId, Guid orderFormId) {
            var connection = _dataContext.Database.GetDbConnection();

            #region SQL Statements

            var sql = " SELECT * FROM BaseOrderForms WHERE ApplicationId=@appId AND OrderId=@orderId AND OrderFormId=@orderFormId; ";

            #endregion SQL Statements

            // Connection is open
            connection.OpenConnectionIfNeeded();

            #region SQL Parameters

            var parameters = new Dictionary<string, Object>();
            parameters["@appId"] = applicationId;
            parameters["@orderId"] = orderId;
            parameters["@orderFormId"] = orderFormId;

            #endregion SQL Parameters

            // Dapper query multiple
            return await (
                await connection.QueryMultipleAsync(
                    sql: sql,
                    param: parameters,
                    commandType: CommandType.Text
                    )).ReadFirstOrDefaultAsync<BaseOrderFormEntity>();
        }

        /// <summary>
        /// Upserts each form in input order and returns the saved entities; a form whose statement
        /// does not affect exactly one row is left out of the result without an error.
        /// </summary>
        public override async Task<IEnumerable<BaseOrderFormEntity>> SaveAsync(Guid applicationId, IEnumerable<BaseOrderFormEntity> orderForms, Guid actorId) {
            // Prepare result
            var updated = new List<BaseOrderFormEntity>();

            // Get connection
            var connection = _dataContext.Database.GetDbConnection();
            // Opened once before the loop; the nested FindAsync calls reuse the same connection.
            connection.OpenConnectionIfNeeded();

            #region Save Orders

            // Reusable Variables
            var sql = string.Empty;
            var parameters = new Dictionary<string, Object>();
            // No transaction wraps the loop, so if a later form throws, the forms before it are
            // already written.
            foreach (var orderForm in orderForms) {
                // Reset
                BaseOrderFormEntity exist = null;

                // Validate IDs
                if (orderForm.OrderId == Guid.Empty) { throw new ArgumentException("OrderIdMissing"); }
                // A supplied id is looked up within this application; if no row is found, the form
                // goes down the INSERT path and keeps the supplied id.
                if (orderForm.OrderFormId != Guid.Empty) { exist = await this.FindAsync(applicationId, orderForm.OrderFormId); }
                // Runs after the lookup, so a freshly generated id never triggers a needless query
                // and always leads to an INSERT.
                if (orderForm.OrderFormId == Guid.Empty) { orderForm.OrderFormId = Guid.NewGuid(); }

                // Prepare updated entity
                orderForm.ApplicationId = applicationId;

                #region SQL Parameters

                // A new dictionary for each form keeps keys added for one form, such as the
                // INSERT-only creation values, from reaching the next statement.
                parameters = new Dictionary<string, Object>();
                parameters["@applicationId"] = applicationId;
                parameters["@orderId"] = orderForm.OrderId;
                parameters["@name"] = orderForm.Name;
                parameters["@type"] = orderForm.Type;
                parameters["@orderNumber"] = orderForm.OrderNumber;
                parameters["@billingAddressId"] = orderForm.BillingAddressId;
                parameters["@discountAmount"] = orderForm.DiscountAmount;
                parameters["@subTotal"] = orderForm.SubTotal;
                parameters["@shippingTotal"] = orderForm.ShippingTotal;
                parameters["@handlingTotal"] = orderForm.HandlingTotal;
                parameters["@taxTotal"] = orderForm.TaxTotal;
                parameters["@total"] = orderForm.Total;
                parameters["@authorizedPaymentTotal"] = orderForm.AuthorizedPaymentTotal;
                parameters["@capturedPaymentTotal"] = orderForm.CapturedPaymentTotal;
                parameters["@description"] = orderForm.Description;
                parameters["@status"] = orderForm.Status;
                parameters["@metadata"] = orderForm.Metadata;
                parameters["@metaContentType"] = orderForm.MetaContentType;
                parameters["@metadataContent"] = orderForm.MetadataContent;
                parameters["@isSync"] = orderForm.IsSync;
                // Taken from the clock at parameter time, separately from what UpdateTracking or
                // CreateTracking set on the entity.
                parameters["@lastModifiedOnDate"] = DateTime.UtcNow;
                parameters["@lastModifiedByUserId"] = actorId;

                #endregion SQL Parameters

                // Update or Insert
                if (exist != null) {
                    #region SQL Statement (UPDATE)

                    // The key comes from the loaded row; it equals orderForm.OrderFormId because
                    // FindAsync matched on that id.
                    parameters["@orderFormId"] = exist.OrderFormId;
                    sql = " UPDATE BaseOrderForms SET ";
                    sql += "ApplicationId=@applicationId,";
                    sql += "OrderId=@orderId,";
                    sql += "Name=@name,";
                    sql += "Type=@type,";
                    sql += "OrderNumber=@orderNumber,";
                    sql += "BillingAddressId=@billingAddressId,";
                    sql += "DiscountAmount=@discountAmount,";
                    sql += "SubTotal=@subTotal,";
                    sql += "ShippingTotal=@shippingTotal,";
                    sql += "HandlingTotal=@handlingTotal,";
                    sql += "TaxTotal=@taxTotal,";
                    sql += "Total=@total,";
                    sql += "AuthorizedPaymentTotal=@authorizedPaymentTotal,";
                    sql += "CapturedPaymentTotal=@capturedPaymentTotal,";
                    sql += "Description=@description,";
                    sql += "Status=@status,";
                    sql += "Metadata=@metadata,";
                    sql += "MetaContentType=@metaContentType,";
                    sql += "MetadataContent=@metadataContent,";
                    sql += "IsSync=@isSync,";
                    sql += "LastModifiedOnDate=@lastModifiedOnDate,";
                    sql += "LastModifiedByUserId=@lastModifiedByUserId";
                    // The WHERE uses only the id, and CreatedOnDate and CreatedByUserId are not in
                    // the SET list, so the original creation values stay in the row.
                    sql += " WHERE OrderFormId=@orderFormId ";

                    // Update entity attributes
                    exist.OrderId = orderForm.OrderId;
                    // Fields are copied onto the loaded instance, which is what gets returned;
                    // apart from ApplicationId, the caller's object is not changed on this path.
                    exist.Name = orderForm.Name;
                    exist.Type = orderForm.Type;
                    exist.OrderNumber = orderForm.OrderNumber;
                    exist.BillingAddressId = orderForm.BillingAddressId;
                    exist.DiscountAmount = orderForm.DiscountAmount;
                    exist.SubTotal = orderForm.SubTotal;
                    exist.ShippingTotal = orderForm.ShippingTotal;
                    exist.HandlingTotal = orderForm.HandlingTotal;
                    exist.TaxTotal = orderForm.TaxTotal;
                    exist.Total = orderForm.Total;
                    exist.AuthorizedPaymentTotal = orderForm.AuthorizedPaymentTotal;
                    exist.CapturedPaymentTotal = orderForm.CapturedPaymentTotal;
                    exist.Description = orderForm.Description;
                    exist.StatusObj = orderForm.StatusObj;
                    exist.MetadataObjs = orderForm.MetadataObjs;
                    exist.MetaContentType = orderForm.MetaContentType;
                    exist.MetadataContentObjs = orderForm.MetadataContentObjs;
                    exist.IsSync = orderForm.IsSync;
                    // The in-memory tracking is refreshed to match the LastModified columns
                    // written by the statement.
                    exist.UpdateTracking(actorId);
                    #endregion SQL Statement (UPDATE)
                } else {
                    #region SQL Statement (INSERT)

                    // Reached both for a new generated id and for a supplied id with no row, so
                    // the caller's own object is stamped and returned.
                    exist = orderForm;
                    exist.CreateTracking(actorId);
                    exist.UpdateTracking(actorId);

                    parameters["@createdOnDate"] = DateTime.UtcNow;
                    parameters["@createdByUserId"] = actorId;
                    parameters["@orderFormId"] = orderForm.OrderFormId;
                    // Column and parameter lists line up one to one; adding a column means adding
                    // it to the parameters above, to this list and to the UPDATE text.
                    sql = " INSERT INTO BaseOrderForms (ApplicationId, OrderId, OrderFormId, Name, Type, OrderNumber, BillingAddressId, DiscountAmount, SubTotal, ShippingTotal, HandlingTotal, TaxTotal, Total, AuthorizedPaymentTotal, CapturedPaymentTotal, Description, Status, Metadata, MetaContentType, MetadataContent, IsSync, LastModifiedOnDate, LastModifiedByUserId, CreatedOnDate, CreatedByUserId) VALUES(@applicationId, @orderId, @orderFormId, @name, @type, @orderNumber, @billingAddressId, @discountAmount, @subTotal, @shippingTotal, @handlingTotal, @taxTotal, @total, @authorizedPaymentTotal, @capturedPaymentTotal, @description, @status, @metadata, @metaContentType, @metadataContent, @isSync, @lastModifiedOnDate, @lastModifiedByUserId, @createdOnDate, @createdByUserId)";

                    #endregion SQL Statement (INSERT)
                }

                // Request with Dapper
                if (await connection.ExecuteAsync(
                    sql: sql,
                    param: parameters,
                    commandType: CommandType.Text
                    ) == 1) {
                    // ExecuteAsync returns the affected row count; for example, if a row is
                    // deleted between FindAsync and the UPDATE, the count is 0 and that form is
                    // skipped.
                    updated.Add(exist);
                }

                // Reset
                exist = null;
            }

            #endregion Save Orders

            // With three forms where the second affects no row, the list holds the first and
            // third, in that order.
            return updated;
        }

        #endregion Methods
    }
}
