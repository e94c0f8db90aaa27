/*
 * Reads and writes order line items in the BaseOrderLineItems table with Dapper, using the
 * database connection of the Entity Framework Core context and overriding the lookups and save of
 * the EF-based repository it inherits from. Each read builds a parameterized SELECT that always
 * filters by application id plus some mix of order, order form, item and line item keys, opens the
 * connection if needed and maps the rows onto BaseOrderLineItemEntity. SaveAsync walks a batch of
 * line items and calls the four-key lookup to choose between an UPDATE and an INSERT for each one.
 * It returns the entities whose statement reported exactly one affected row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Dapper;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.DB;
using GALREVAN.Framework.Cache;
using System.Data;
using GALREVAN.Framework.DB.Extensions;

namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Serves the same interface as its base class; calls are answered by the overrides here, and
    /// members not overridden fall through to the EF implementation.
    /// </summary>
    public class DapperOrderLineItemRepository : EfOrderLineItemRepository, IOrderLineItemRepository
    {
        private const string CachePrefix = "BaseOrderLineItem-";

        /// <summary>
        /// Kept only to reach the underlying DbConnection; the same instance is also handed to the
        /// base constructor, so both layers share one context and connection.
        /// </summary>
        private readonly OrderServiceDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public DapperOrderLineItemRepository(OrderServiceDbContext dataContext, ICacheService cacheService) : base(
            dataContext, cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        /// <summary>
        /// Returns every line item of one order form within the application as a materialized list;
        /// when nothing matches, the list is empty rather than null.
        /// </summary>
        public override async Task<IEnumerable<BaseOrderLineItemEntity>> GetByOrderFormAsync(Guid applicationId, Guid orderFormId)
        {
            var connection = _dataContext.Database.GetDbConnection();

            var sql = " SELECT * FROM BaseOrderLineItems WHERE ApplicationId=@applicationId AND OrderFormId=@orderFormId; ";
            var parameters = new Dictionary<string, object>();
            parameters["@applicationId"] = applicationId;
            parameters["@orderFormId"] = orderFormId;

            // Opens the connection only if the context has not done so already, so Dapper can run
            // on it.
            connection.OpenConnectionIfNeeded();
            // The two nulls are the transaction and the command timeout; the batch holds a single
            // SELECT, so only its first result set is read.
            var multi = await connection.QueryMultipleAsync(sql, parameters, null, null, CommandType.Text);
            return (await multi.ReadAsync<BaseOrderLineItemEntity>()).ToList();
        }

        /// <summary>
        /// Returns all line items of an order across all of its order forms, as a list that is
        /// empty when none match.
        /// </summary>
        public override async Task<IEnumerable<BaseOrderLineItemEntity>> GetByOrderAsync(Guid applicationId,
            Guid orderId)
        {
            var connection = _dataContext.Database.GetDbConnection();

            var sql = " SELECT * FROM BaseOrderLineItems WHERE ApplicationId=@applicationId AND OrderId=@orderId; ";
            var parameters = new Dictionary<string, object>();
            parameters["@applicationId"] = applicationId;
            parameters["@orderId"] = orderId;

            connection.OpenConnectionIfNeeded();
            var multi = await connection.QueryMultipleAsync(sql, parameters, null, null, CommandType.Text);
            return (await multi.ReadAsync<BaseOrderLineItemEntity>()).ToList();
        }

        /// <summary>
        /// Looks a line item up by its string item id within one order and order form. It returns
        /// null when no row matches; when several rows share the item id, only the first one the
        /// database returns is given, because the query has no ORDER BY.
        /// </summary>
        public override async Task<BaseOrderLineItemEntity> GetByOrderAndOrderFormAsync(Guid applicationId, Guid orderId,
            Guid orderFormId,
            string itemId)
        {
            var connection = _dataContext.Database.GetDbConnection();

            var sql =
                " SELECT * FROM BaseOrderLineItems WHERE ApplicationId=@applicationId AND ItemId=@itemId AND OrderId=@orderId AND OrderFormId=@orderFormId; ";

            var parameters = new Dictionary<string, object>();
            parameters["@applicationId"] = applicationId;
            parameters["@itemId"] = itemId;
            parameters["@orderId"] = orderId;
            parameters["@orderFormId"] = orderFormId;

            connection.OpenConnectionIfNeeded();
            var multi = await connection.QueryMultipleAsync(sql, parameters, null, null, CommandType.Text);
            // ReadFirstOrDefaultAsync takes the first row of the result set or null, so callers
            // must handle a missing line item.
            return (await multi.ReadFirstOrDefaultAsync<BaseOrderLineItemEntity>());
        }

        /// <summary>
        /// The same four-key lookup keyed by line item id; SaveAsync uses it to decide whether an
        /// incoming item already exists.
        /// </summary>
        public override async Task<BaseOrderLineItemEntity> GetByOrderAndOrderFormAsync(Guid applicationId, Guid orderId,
            Guid orderFormId,
            Guid lineItemId)
        {
            var connection = _dataContext.Database.GetDbConnection();

            var sql =
                " SELECT * FROM BaseOrderLineItems WHERE ApplicationId=@applicationId AND LineItemId=@lineItemId AND OrderId=@orderId AND OrderFormId=@orderFormId; ";

            var parameters = new Dictionary<string, object>();
            parameters["@applicationId"] = applicationId;
            parameters["@lineItemId"] = lineItemId;
            parameters["@orderId"] = orderId;
            parameters["@orderFormId"] = orderFormId;

            connection.OpenConnectionIfNeeded();
            var multi = await connection.QueryMultipleAsync(sql, parameters, null, null, CommandType.Text);
            // Returns null when the line item id exists but belongs to another order, order form
            // or application, which makes SaveAsync treat such an item as new.
            return (await multi.ReadFirstOrDefaultAsync<BaseOrderLineItemEntity>());
        }

        /// <summary>
        /// Finds a line item by id within the application alone, without checking which order it
        /// belongs to; returns null when absent.
        /// </summary>
        public override async Task<BaseOrderLineItemEntity> FindAsync(Guid applicationId, Guid id)
        {
            var connection = _dataContext.Database.GetDbConnection();

            var sql = " SELECT * FROM BaseOrderLineItems WHERE ApplicationId=@applicationId AND LineItemId=@id; ";
            connection.OpenConnectionIfNeeded();
            Dictionary<string, object> parameters = new()
            {
                {"@applicationId", applicationId},
                {"@id", id}
            };
            var multi = await connection.QueryMultipleAsync(sql, parameters, null, null, CommandType.Text);
            return (await multi.ReadFirstOrDefaultAsync<BaseOrderLineItemEntity>());
        }


        /// <summary>
        /// Like FindAsync, but the row must also belong to the given order, so an id from another
        /// order yields null.
        /// </summary>
        public override async Task<BaseOrderLineItemEntity> FindByOrderAsync(Guid applicationId, Guid id, Guid orderId)
        {
            var connection = _dataContext.Database.GetDbConnection();

            var sql =
                " SELECT * FROM BaseOrderLineItems WHERE ApplicationId=@applicationId AND LineItemId=@id AND OrderId=@orderId; ";
            connection.OpenConnectionIfNeeded();
            Dictionary<string, object> parameters = new()
            {
                {"@applicationId", applicationId},
                {"@id", id},
                {"@orderId", orderId}
            };
            var multi = await connection.QueryMultipleAsync(sql, parameters, null, null, CommandType.Text);
            return (await multi.ReadFirstOrDefaultAsync<BaseOrderLineItemEntity>());
        }

        /// <summary>
        /// Upserts each line item in input order and stamps the acting user. Each statement runs as
        /// soon as its item is processed, so an exception partway through leaves the earlier items
        /// already written.
        /// </summary>
        public override async Task<IEnumerable<BaseOrderLineItemEntity>> SaveAsync(Guid applicationId,
            IEnumerable<BaseOrderLineItemEntity> lineItems, Guid actorId)
        {
            var updated = new List<BaseOrderLineItemEntity>();
            var connection = _dataContext.Database.GetDbConnection();
            connection.OpenConnectionIfNeeded();
            var sql = string.Empty;
            var parameters = new Dictionary<string, object>();

            foreach (var lineItem in lineItems)
            {
                // Both order keys are required before anything is looked up. For example, the
                // third item of a batch with an empty OrderId throws after the first two have been
                // saved.
                if (lineItem.OrderId == Guid.Empty)
                {
                    throw new ArgumentException("OrderIdMissing");
                }

                if (lineItem.OrderFormId == Guid.Empty)
                {
                    throw new ArgumentException("OrderFormIdMissing");
                }

                BaseOrderLineItemEntity exist = null;
                // The lookup is skipped for items without an id, since they can only be inserted.
                if (lineItem.LineItemId != Guid.Empty)
                {
                    exist = await GetByOrderAndOrderFormAsync(applicationId, lineItem.OrderId, lineItem.OrderFormId,
                        lineItem.LineItemId);
                }


                // A supplied id that matches no row in this application, order and order form is
                // replaced by a fresh Guid. For example, an item carrying id X that is not found
                // gets a new id Y, is inserted as Y, and the caller's object now holds Y.
                if (lineItem.LineItemId == Guid.Empty || exist == null)
                {
                    lineItem.LineItemId = Guid.NewGuid();
                }

                // Forces the item into the calling application, whatever value it arrived with.
                lineItem.ApplicationId = applicationId;

                // A new dictionary each iteration keeps insert-only keys such as @createdOnDate
                // from one item out of the next item's command.
                parameters = new Dictionary<string, object>();
                parameters["@applicationId"] = applicationId;
                parameters["@orderId"] = lineItem.OrderId;
                parameters["@orderFormId"] = lineItem.OrderFormId;
                parameters["@customerId"] = lineItem.CustomerId;
                parameters["@customerName"] = lineItem.CustomerName;
                parameters["@description"] = lineItem.Description;
                parameters["@itemId"] = lineItem.ItemId;
                parameters["@itemName"] = lineItem.ItemName;
                parameters["@itemDescription"] = lineItem.ItemDescription;
                parameters["@quantity"] = lineItem.Quantity;
                parameters["@unit"] = lineItem.Unit;
                parameters["@placedPrice"] = lineItem.PlacedPrice;
                parameters["@listPrice"] = lineItem.ListPrice;
                parameters["@lineItemDiscountAmount"] = lineItem.LineItemDiscountAmount;
                parameters["@orderLevelDiscountAmount"] = lineItem.OrderLevelDiscountAmount;
                parameters["@extendPrice"] = lineItem.ExtendPrice;
                parameters["@returnReason"] = lineItem.ReturnReason;
                parameters["@origLineItemId"] = lineItem.OrigLineItemId;
                parameters["@returnQuantity"] = lineItem.ReturnQuantity;
                parameters["@saleTax"] = lineItem.SaleTax;
                parameters["@taxCategoryId"] = lineItem.TaxCategoryId;
                parameters["@status"] = lineItem.Status;
                parameters["@metaContentType"] = lineItem.MetaContentType;
                parameters["@metadataContent"] = lineItem.MetadataContent;
                parameters["@isSync"] = lineItem.IsSync;
                // Modification time is taken here in UTC at save time, not from the incoming
                // entity.
                parameters["@lastModifiedOnDate"] = DateTime.UtcNow;
                parameters["@lastModifiedByUserId"] = actorId;
                // Update path: the WHERE clause matches on line item id alone, because the lookup
                // above has already tied that id to this application, order and order form.
                if (exist != null)
                {
                    parameters["@lineItemId"] = exist.LineItemId;
                    sql = " UPDATE BaseOrderLineItems SET ";
                    sql += "ApplicationId=@applicationId,";
                    sql += "OrderFormId=@orderFormId,";
                    sql += "CustomerId=@customerId,";
                    sql += "CustomerName=@customerName,";
                    sql += "Description=@description,";
                    sql += "ItemId=@itemId,";
                    sql += "ItemName=@itemName,";
                    sql += "ItemDescription=@itemDescription,";
                    sql += "Quantity=@quantity,";
                    sql += "Unit=@unit,";
                    sql += "PlacedPrice=@placedPrice,";
                    sql += "ListPrice=@listPrice,";
                    sql += "LineItemDiscountAmount=@lineItemDiscountAmount,";
                    sql += "OrderLevelDiscountAmount=@orderLevelDiscountAmount,";
                    sql += "ExtendPrice=@extendPrice,";
                    sql += "ReturnReason=@returnReason,";
                    sql += "OrigLineItemId=@origLineItemId,";
                    sql += "ReturnQuantity=@returnQuantity,";
                    sql += "SaleTax=@saleTax,";
                    sql += "TaxCategoryId=@taxCategoryId,";
                    sql += "Status=@status,";
                    sql += "MetaContentType=@metaContentType,";
                    sql += "MetadataContent=@metadataContent,";
                    sql += "IsSync=@isSync,";
                    sql += "LastModifiedOnDate=@lastModifiedOnDate,";
                    sql += "LastModifiedByUserId=@lastModifiedByUserId";
                    sql += " WHERE LineItemId=@lineItemId ";

                    // Copies the incoming values onto the loaded entity, which is the object
                    // returned for updates; members not copied here keep the values read from the
                    // table.
                    exist.OrderId = lineItem.OrderId;
                    exist.OrderFormId = lineItem.OrderFormId;
                    exist.CustomerId = lineItem.CustomerId;
                    exist.CustomerName = lineItem.CustomerName;
                    exist.Description = lineItem.Description;
                    exist.ItemId = lineItem.ItemId;
                    exist.ItemName = lineItem.ItemName;
                    exist.ItemDescription = lineItem.ItemDescription;
                    exist.Quantity = lineItem.Quantity;
                    exist.Unit = lineItem.Unit;
                    exist.PlacedPrice = lineItem.PlacedPrice;
                    exist.ListPrice = lineItem.ListPrice;
                    exist.LineItemDiscountAmount = lineItem.LineItemDiscountAmount;
                    exist.OrderLevelDiscountAmount = lineItem.OrderLevelDiscountAmount;
                    exist.ExtendPrice = lineItem.ExtendPrice;
                    exist.ReturnReason = lineItem.ReturnReason;
                    exist.OrigLineItemId = lineItem.OrigLineItemId;
                    exist.ReturnQuantity = lineItem.ReturnQuantity;
                    exist.SaleTax = lineItem.SaleTax;
                    exist.TaxCategoryId = lineItem.TaxCategoryId;
                    exist.OrderStatusObj = lineItem.OrderStatusObj;
                    exist.MetaContentType = lineItem.MetaContentType;
                    exist.MetadataContentObjs = lineItem.MetadataContentObjs;
                    exist.IsSync = lineItem.IsSync;
                    // Only the modification tracking is refreshed, so the creation data read from
                    // the row stays as it was.
                    exist.UpdateTracking(actorId);
                }
                else
                {
                    // Insert path: created and last-modified stamps are both set to this call's
                    // time and actor.
                    parameters["@createdOnDate"] = DateTime.UtcNow;
                    parameters["@createdByUserId"] = actorId;
                    parameters["@lineItemId"] = lineItem.LineItemId;

                    // The caller's own object becomes the result and is changed in place, so the
                    // caller sees the generated id and tracking values.
                    exist = lineItem;
                    exist.ApplicationId = applicationId;
                    exist.CreateTracking(actorId);
                    exist.UpdateTracking(actorId);
                    sql =
                        " INSERT INTO BaseOrderLineItems (ApplicationId, LineItemId, OrderId, OrderFormId, CustomerId, CustomerName, Description, ItemId, ItemName, ItemDescription, Quantity, Unit, PlacedPrice, ListPrice, LineItemDiscountAmount, OrderLevelDiscountAmount, ExtendPrice, ReturnReason, OrigLineItemId, ReturnQuantity, SaleTax, TaxCategoryId, Status, MetaContentType, MetadataContent, IsSync, LastModifiedOnDate, LastModifiedByUserId, CreatedOnDate, CreatedByUserId) VALUES(@applicationId, @lineItemId, @orderId, @orderFormId, @customerId, @customerName, @description, @itemId, @itemName, @itemDescription, @quantity, @unit, @placedPrice, @listPrice, @lineItemDiscountAmount, @orderLevelDiscountAmount, @extendPrice, @returnReason, @origLineItemId, @returnQuantity, @saleTax, @taxCategoryId, @status, @metaContentType, @metadataContent, @isSync, @lastModifiedOnDate, @lastModifiedByUserId, @createdOnDate, @createdByUserId)";
                }

                // An item is added to the result only when its statement affects exactly one row.
                // When an UPDATE matches nothing, that item is dropped without an error, so the
                // returned list can be shorter than the input.
                if (await connection.ExecuteAsync(sql, parameters, null, null, CommandType.Text) == 1)
                {
                    updated.Add(exist);
                }

                exist = null;
            }

            // The list keeps input order and holds the loaded entity for updates and the caller's
            // object for inserts.
            return updated;
        }
    }
}
