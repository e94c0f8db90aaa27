/*
 * Reads and writes order rows with hand-written SQL run through Dapper, instead of going through
 * Entity Framework tracking. Every method takes the connection from the same OrderServiceDbContext
 * that is passed to the base repository, and calls OpenConnectionIfNeeded before running commands
 * on it. The class never disposes that connection, which leaves its lifetime to the context.
 * Lookups return the first matching BaseOrders row or null. SaveAsync reuses the lookups to choose
 * between UPDATE and INSERT, and DeleteAsync returns the removed row. Each query is scoped by
 * ApplicationId, except the child-table reads in the detail query.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.OrderService.Business.Models;
using GALREVAN.OrderService.DB;
using GALREVAN.OrderService.Entities;

namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Overrides the listed members of EfOrderGroupRepository and keeps its constructor chain, so
    /// any member not overridden here still runs the base implementation on the same context.
    /// </summary>
    public class DapperOrderGroupRepository : EfOrderGroupRepository, IOrderGroupRepository
    {
        /// <summary>
        /// A second reference to the context given to the base constructor. It is kept so these
        /// overrides can reach Database.GetDbConnection.
        /// </summary>
        private readonly OrderServiceDbContext _dataContext;

        public DapperOrderGroupRepository(OrderServiceDbContext dataContext)
            : base(dataContext)
        {
            _dataContext = dataContext;
        }

        /// <summary>
        /// Sends one batch holding one SELECT for the order, plus four child SELECTs when
        /// isGetAllDetail is true. It then reads the result sets back in the same order they were
        /// appended.
        /// </summary>
        public override async Task<OrderGroupEntity> FindOrderGroupDetailAsync(Guid applicationId, Guid orderId, bool isGetAllDetail)
        {
            var dbConnection = _dataContext.Database.GetDbConnection();
            var queryString = " SELECT * FROM BaseOrders WHERE Id=@orderId AND ApplicationId=@applicationId; ";
            if (isGetAllDetail)
            {
                // The child statements filter only on OrderId. The ApplicationId check applies
                // just to the BaseOrders statement.
                queryString += " SELECT * FROM BaseOrderForms WHERE OrderId=@orderId; ";
                queryString += " SELECT * FROM BaseOrderAddresses WHERE OrderId=@orderId; ";
                queryString += " SELECT * FROM BaseOrderLineItems WHERE OrderId=@orderId; ";
                queryString += " SELECT * FROM BaseOrderFormPayments WHERE OrderId=@orderId; ";
            }

            // Dapper binds each dictionary key to the matching @name in the SQL text. Every key
            // used in the batch must be present.
            var parameters = new Dictionary<string, object>();
            parameters["@orderId"] = orderId;
            parameters["@applicationId"] = applicationId;

            dbConnection.OpenConnectionIfNeeded();
            // QueryMultipleAsync returns a grid reader whose result sets must be consumed strictly
            // in statement order.
            var query = await dbConnection.QueryMultipleAsync(queryString, parameters, commandType: CommandType.Text);

            var order = new OrderGroupEntity();
            // If no order matches, OrderGroup is null, but an OrderGroupEntity is still returned.
            // In detail mode, the child result sets are still read by OrderId.
            order.OrderGroup = await query.ReadFirstOrDefaultAsync<BaseOrderEntity>();

            if (isGetAllDetail)
            {
                // The reads follow the append order above: forms, addresses, line items, payments.
                // Reordering either list would map rows onto the wrong entity types. The true
                // argument buffers each set into a list before the next set is read.
                order.OrderForms = await query.ReadAsync<BaseOrderFormEntity>(true);
                order.Addresses = await query.ReadAsync<BaseOrderAddressEntity>(true);
                order.LineItems = await query.ReadAsync<BaseOrderLineItemEntity>(true);
                order.Payments = await query.ReadAsync<BaseOrderFormPaymentEntity>(true);
            }
            return order;
        }

        /// <summary>
        /// Single-statement lookup by primary key within an application. It returns null when
        /// nothing matches.
        /// </summary>
        public override async Task<BaseOrderEntity> FindAsync(Guid applicationId, Guid id)
        {
            var dbConnection = _dataContext.Database.GetDbConnection();
            var queryString = " SELECT * FROM BaseOrders WHERE ApplicationId=@applicationId AND Id=@id; ";
            dbConnection.OpenConnectionIfNeeded();

            var parameters = new Dictionary<string, object>();
            parameters["@applicationId"] = applicationId;
            parameters["@id"] = id;

            var query = await dbConnection.QueryMultipleAsync(queryString, parameters, commandType: CommandType.Text);
            return await query.ReadFirstOrDefaultAsync<BaseOrderEntity>();
        }

        /// <summary>
        /// Lookup by the order number within an application. SaveAsync uses it first to detect an
        /// existing row. If several rows share the number, only the first returned is used.
        /// </summary>
        public override async Task<BaseOrderEntity> FindAsync(Guid applicationId, string orderNumber)
        {
            var dbConnection = _dataContext.Database.GetDbConnection();
            var queryString = " SELECT * FROM BaseOrders WHERE ApplicationId=@applicationId AND OrderNumber=@orderNumber; ";
            dbConnection.OpenConnectionIfNeeded();

            var parameters = new Dictionary<string, object>();
            parameters["@applicationId"] = applicationId;
            parameters["@orderNumber"] = orderNumber;

            var query = await dbConnection.QueryMultipleAsync(queryString, parameters, commandType: CommandType.Text);
            return await query.ReadFirstOrDefaultAsync<BaseOrderEntity>();
        }

        /// <summary>
        /// Same as the Id lookup, with the added condition that CustomerId matches. It returns null
        /// both when the order is missing and when it belongs to another customer.
        /// </summary>
        public override async Task<BaseOrderEntity> FindByUserAsync(Guid applicationId, Guid id, string customerId)
        {
            var dbConnection = _dataContext.Database.GetDbConnection();
            var queryString = " SELECT * FROM BaseOrders WHERE ApplicationId=@applicationId AND Id=@id AND CustomerId=@customerId; ";
            dbConnection.OpenConnectionIfNeeded();

            var parameters = new Dictionary<string, object>();
            parameters["@applicationId"] = applicationId;
            parameters["@id"] = id;
            parameters["@customerId"] = customerId;

            var query = await dbConnection.QueryMultipleAsync(queryString, parameters, commandType: CommandType.Text);
            return await query.ReadFirstOrDefaultAsync<BaseOrderEntity>();
        }

        /// <summary>
        /// Filters BaseOrders by type and customer. Reading as Guid? makes Dapper map the first
        /// column of the first row, and it returns null when no row matches.
        /// </summary>
        public override async Task<Guid?> FindCartIdByUserAsync(Guid applicationId, string cartType, string customerId)
        {
            var dbConnection = _dataContext.Database.GetDbConnection();
            var queryString = " SELECT * FROM BaseOrders WHERE ApplicationId=@applicationId AND Type=@type AND CustomerId=@customerId; ";
            dbConnection.OpenConnectionIfNeeded();

            var parameters = new Dictionary<string, object>();
            parameters["@applicationId"] = applicationId;
            parameters["@type"] = cartType;
            parameters["@customerId"] = customerId;

            var query = await dbConnection.QueryMultipleAsync(queryString, parameters, commandType: CommandType.Text);
            return await query.ReadFirstOrDefaultAsync<Guid?>();
        }

        /// <summary>
        /// Upserts one order. It looks for an existing row by OrderNumber, then by Id, and sends
        /// UPDATE if either finds one and INSERT otherwise. The entity it returns reflects what was
        /// written.
        /// </summary>
        public override async Task<BaseOrderEntity> SaveAsync(Guid applicationId, BaseOrderEntity order, Guid actorId)
        {
            BaseOrderEntity exist = null;
            // OrderNumber takes precedence over Id. Example: an incoming order with OrderNumber A1
            // and Id X, where the stored A1 row has Id Y, updates row Y and returns an entity
            // whose Id is Y.
            if (!string.IsNullOrWhiteSpace(order.OrderNumber))
            {
                exist = await FindAsync(applicationId, order.OrderNumber);
            }
            if (exist == null && order.Id != default(Guid))
            {
                exist = await FindAsync(applicationId, order.Id);
            }
            // Only a new order with no Id gets a generated Guid. A new order that already carries
            // an Id is inserted with that Id.
            if (exist == null && order.Id == default(Guid))
            {
                order.Id = Guid.NewGuid();
            }

            var dbConnection = _dataContext.Database.GetDbConnection();
            dbConnection.OpenConnectionIfNeeded();

            var queryString = string.Empty;
            // These parameters are shared by both the UPDATE and INSERT texts. The branch below
            // adds @id, and for inserts also the creation fields.
            var parameters = new Dictionary<string, object>();
            parameters["@applicationId"] = applicationId;
            parameters["@name"] = order.Name;
            parameters["@type"] = order.Type;
            parameters["@customerId"] = order.CustomerId;
            parameters["@customerName"] = order.CustomerName;
            parameters["@description"] = order.Description;
            parameters["@orderNumber"] = order.OrderNumber;
            parameters["@displayName"] = order.DisplayName;
            parameters["@addressId"] = order.AddressId;
            parameters["@supplierAddressId"] = order.SupplierAddressId;
            parameters["@customerAddressId"] = order.CustomerAddressId;
            parameters["@billingCurrency"] = order.BillingCurrency;
            parameters["@status"] = order.Status;
            parameters["@orderFormsTotal"] = order.OrderFormsTotal;
            parameters["@customTermEndDate"] = order.CustomTermEndDate;
            parameters["@lastPaymentDate"] = order.LastPaymentDate;
            parameters["@orderDate"] = order.OrderDate;
            parameters["@metaContentType"] = order.MetaContentType;
            parameters["@metadataContent"] = order.MetadataContent;
            parameters["@metadata"] = order.Metadata;
            parameters["@labelsJson"] = order.LabelsJson;
            parameters["@isSync"] = order.IsSync;
            parameters["@createdChannel"] = order.CreatedChannel;
            parameters["@workflowState"] = order.WorkflowState;
            // The timestamp is taken here for the SQL. The in-memory entity gets its own
            // DateTime.UtcNow call later, so the two values can differ slightly.
            parameters["@lastModifiedOnDate"] = DateTime.UtcNow;
            parameters["@lastModifiedByUserId"] = actorId;

            if (exist != null)
            {
                // The update targets the Id of the row that was found, not the incoming order's
                // Id. The WHERE clause filters on Id alone.
                parameters["@id"] = exist.Id;
                queryString = " UPDATE BaseOrders SET ";
                queryString += "ApplicationId=@applicationId,";
                queryString += "Name=@name,";
                queryString += "Type=@type,";
                queryString += "CustomerId=@customerId,";
                queryString += "CustomerName=@customerName,";
                queryString += "Description=@description,";
                queryString += "OrderNumber=@orderNumber,";
                queryString += "DisplayName=@displayName,";
                queryString += "AddressId=@addressId,";
                queryString += "SupplierAddressId=@supplierAddressId,";
                queryString += "CustomerAddressId=@customerAddressId,";
                queryString += "BillingCurrency=@billingCurrency,";
                queryString += "Status=@status,";
                queryString += "OrderFormsTotal=@orderFormsTotal,";
                queryString += "CustomTermEndDate=@customTermEndDate,";
                queryString += "LastPaymentDate=@lastPaymentDate,";
                queryString += "OrderDate=@orderDate,";
                queryString += "MetaContentType=@metaContentType,";
                queryString += "MetadataContent=@metadataContent,";
                queryString += "Metadata=@metadata,";
                queryString += "LabelsJson=@labelsJson,";
                queryString += "IsSync=@isSync,";
                queryString += "CreatedChannel=@createdChannel,";
                queryString += "WorkflowState=@workflowState,";
                queryString += "LastModifiedOnDate=@lastModifiedOnDate,";
                queryString += "LastModifiedByUserId=@lastModifiedByUserId";
                queryString += " WHERE Id=@id ";


                // Copies the incoming values onto the fetched entity so the caller receives the
                // updated state. CreatedOnDate and CreatedByUserId are not touched.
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
                exist.OrderFormsTotal = order.OrderFormsTotal;
                exist.CustomTermEndDate = order.CustomTermEndDate;
                exist.LastPaymentDate = order.LastPaymentDate;
                exist.OrderDate = order.OrderDate;
                exist.MetaContentType = order.MetaContentType;
                exist.MetadataContentObjs = order.MetadataContentObjs;
                exist.MetadataObjs = order.MetadataObjs;
                exist.LabelsObjs = order.LabelsObjs;
                exist.WorkflowState = order.WorkflowState;
                exist.IsSync = order.IsSync;
                exist.CreatedChannel = order.CreatedChannel;
                exist.LastModifiedOnDate = DateTime.UtcNow;
                exist.LastModifiedByUserId = actorId;
            }
            else
            {
                // For inserts the caller's own object is stamped and returned, so its
                // ApplicationId and audit fields change in place.
                exist = order;
                exist.ApplicationId = applicationId;
                // Keeps a creation date the caller supplied. Only an empty one is replaced with
                // the current UTC time.
                if (exist.CreatedOnDate == null)
                {
                    exist.CreatedOnDate = DateTime.UtcNow;
                }
                exist.CreatedByUserId = actorId;
                exist.LastModifiedOnDate = DateTime.UtcNow;
                exist.LastModifiedByUserId = actorId;

                parameters["@createdOnDate"] = exist.CreatedOnDate == null ? DateTime.UtcNow : exist.CreatedOnDate.Value;
                parameters["@createdByUserId"] = actorId;
                parameters["@id"] = order.Id;

                // The column list and VALUES list are positional. Adding a column means adding its
                // parameter at the same position, plus a matching dictionary entry above.
                queryString = " INSERT INTO BaseOrders (ApplicationId, Id, Name, Type, CustomerId, CustomerName, Description, OrderNumber, DisplayName, AddressId, SupplierAddressId, CustomerAddressId, BillingCurrency, Status, OrderFormsTotal, CustomTermEndDate, LastPaymentDate, OrderDate, MetaContentType, MetadataContent, Metadata, LabelsJson, WorkflowState, IsSync, CreatedChannel, LastModifiedOnDate, LastModifiedByUserId, CreatedOnDate, CreatedByUserId) VALUES(@applicationId, @id, @name, @type, @customerId, @customerName, @description, @orderNumber, @displayName, @addressId, @supplierAddressId, @customerAddressId, @billingCurrency, @status, @orderFormsTotal, @customTermEndDate, @lastPaymentDate, @orderDate, @metaContentType, @metadataContent, @metadata, @labelsJson, @workflowState, @isSync, @createdChannel, @lastModifiedOnDate, @lastModifiedByUserId, @createdOnDate, @createdByUserId)";
            }
            // A single command is executed with no transaction. The lookups above and this write
            // are separate round trips on the same connection.
            await dbConnection.ExecuteAsync(queryString, parameters, commandType: CommandType.Text);
            return exist;
        }

        public override async Task<BaseOrderEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId)
        {
            var dbConnection = _dataContext.Database.GetDbConnection();
            // OUTPUT deleted.* returns the removed row in the same statement, so no separate
            // SELECT is needed before deleting.
            var queryString = " DELETE FROM BaseOrders OUTPUT deleted.* WHERE ApplicationId=@applicationId AND Id=@id; ";
            dbConnection.OpenConnectionIfNeeded();

            var parameters = new Dictionary<string, object>();
            parameters["@applicationId"] = applicationId;
            parameters["@id"] = id;

            // Yields the deleted row mapped to BaseOrderEntity, or null when no row matched the
            // application and Id.
            return await dbConnection.QueryFirstOrDefaultAsync<BaseOrderEntity>(queryString, param: parameters, commandType: CommandType.Text);
        }
    }
}
