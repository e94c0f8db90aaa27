/*
 * Reads and writes order-form payment rows with hand-written SQL through Dapper, on the same
 * database connection that the EF Core context holds, and overrides the three lookups and the
 * batch save of the EF-based repository it extends. Each lookup takes the context's DbConnection,
 * calls OpenConnectionIfNeeded on it, and maps rows of the BaseOrderFormPayments table straight
 * onto BaseOrderFormPaymentEntity. SaveAsync calls FindAsync for each payment that already has a
 * PaymentId to choose between an UPDATE and an INSERT, and runs one statement per payment. Every
 * read filters on the caller's applicationId, and every written row gets it as its ApplicationId.
 */
using System.Data;
using Dapper;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.OrderService.DB;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Interfaces;

namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Members it doesn't override still come from EfOrderPaymentRepository, so only the four
    /// methods below go through Dapper.
    /// </summary>
    public class DapperOrderPaymentRepository : EfOrderPaymentRepository, IOrderPaymentRepository
    {
        private const string CachePrefix = "BaseOrderPayment-";

        /// <summary>
        /// The same context is handed to the base class; here only its connection is used, so
        /// entities returned by these methods are not attached to EF's change tracker.
        /// </summary>
        private readonly OrderServiceDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public DapperOrderPaymentRepository(OrderServiceDbContext dataContext, ICacheService cacheService) : base(dataContext, cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        /// <summary>
        /// Returns every payment of one order in the application; Dapper maps columns to properties
        /// by name, so SELECT * depends on column names matching the entity's property names.
        /// </summary>
        public override async Task<IEnumerable<BaseOrderFormPaymentEntity>> GetByOrderAsync(
            Guid applicationId,
            OrderId orderId
        )
        {
            var conn = _dataContext.Database.GetDbConnection();

            var strQuery = @" SELECT * FROM BaseOrderFormPayments WHERE ApplicationId=@applicationId AND OrderId=@orderId; ";

            conn.OpenConnectionIfNeeded();
            // Dapper accepts a dictionary of name/value pairs as parameters; the OrderId wrapper
            // is sent as the value AsPrimitive returns rather than as the wrapper object.
            var parameters = new Dictionary<string, object>
            {
                { "@applicationId", applicationId },
                { "@orderId", orderId.AsPrimitive() }
            };

            // Only the first result set is read; buffered: true loads every row into a list before
            // returning, so the result can be enumerated after the reader is no longer used.
            return await (await conn.QueryMultipleAsync(strQuery, parameters, commandType: CommandType.Text)).ReadAsync<BaseOrderFormPaymentEntity>(true);
        }

        /// <summary>
        /// Same pattern as GetByOrderAsync but filtered on OrderFormId, giving the payments of a
        /// single order form.
        /// </summary>
        public override async Task<IEnumerable<BaseOrderFormPaymentEntity>> GetByOrderFormAsync(
            Guid applicationId,
            OrderFormId orderFormId
        )
        {
            var conn = _dataContext.Database.GetDbConnection();

            var strQuery = @" SELECT * FROM BaseOrderFormPayments WHERE ApplicationId=@applicationId AND OrderFormId=@orderFormId; ";

            conn.OpenConnectionIfNeeded();
            var parameters = new Dictionary<string, object>
            {
                { "@applicationId", applicationId },
                { "@orderFormId", orderFormId.AsPrimitive() }
            };
            var res = await conn.QueryMultipleAsync(strQuery, parameters, commandType: CommandType.Text);
            return await res.ReadAsync<BaseOrderFormPaymentEntity>(true);
        }

        /// <summary>
        /// Looks up one payment by PaymentId within the application; ReadFirstOrDefaultAsync yields
        /// null on an empty result, and SaveAsync uses that null to choose INSERT over UPDATE.
        /// </summary>
        public override async Task<BaseOrderFormPaymentEntity> FindAsync(
            Guid applicationId,
            Guid id
        )
        {
            var conn = _dataContext.Database.GetDbConnection();
            var strQuery = @" SELECT * FROM BaseOrderFormPayments WHERE ApplicationId=@applicationId AND PaymentId=@paymentId; ";
            conn.OpenConnectionIfNeeded();
            var parameters = new Dictionary<string, object>
            {
                { "@applicationId", applicationId },
                { "@paymentId", id }
            };

            return await (await conn.QueryMultipleAsync(strQuery, parameters, commandType: CommandType.Text)).ReadFirstOrDefaultAsync<BaseOrderFormPaymentEntity>();
        }

        /// <summary>
        /// Upserts each payment in turn and returns, in input order, the entities whose statement
        /// affected exactly one row. Example: payment A with an empty PaymentId and payment B whose
        /// PaymentId is stored; A gets a new Guid and is inserted, B is updated, and the list holds
        /// A's own object followed by the row read for B with B's values copied onto it.
        /// </summary>
        public override async Task<IEnumerable<BaseOrderFormPaymentEntity>> SaveAsync(
            Guid applicationId,
            IEnumerable<BaseOrderFormPaymentEntity> orderPayments,
            Guid actorId
        )
        {
            var updated = new List<BaseOrderFormPaymentEntity>();
            // Statements run one at a time on this connection and no transaction is started in
            // this method.
            var connection = _dataContext.Database.GetDbConnection();
            connection.OpenConnectionIfNeeded();

            var strQuery = string.Empty;
            var parameters = new Dictionary<string, object>();

            foreach (var orderPayment in orderPayments)
            {
                BaseOrderFormPaymentEntity exist = null;

                // The check runs per item inside the loop, so if the third payment has an empty
                // OrderId the exception comes after the first two statements have already
                // executed.
                if (orderPayment.OrderId == Guid.Empty)
                {
                    throw new ArgumentException("OrderIdMissing");
                }

                // A PaymentId that is set but not found in this application still leads to INSERT
                // and keeps the caller's id as the new key; an empty PaymentId gets a fresh Guid
                // below.
                if (orderPayment.PaymentId != Guid.Empty)
                {
                    exist = await FindAsync(applicationId, orderPayment.PaymentId);
                }
                else
                {
                    orderPayment.PaymentId = Guid.NewGuid();
                }

                // The caller's object is changed in place: ApplicationId is forced to the
                // argument, while SubmittedUserId and SubmittedTime are filled from actorId and
                // the current UTC time only when missing, so values already set survive both
                // insert and update.
                orderPayment.ApplicationId = applicationId;
                if (string.IsNullOrEmpty(orderPayment.SubmittedUserId))
                {
                    orderPayment.SubmittedUserId = actorId.ToString();
                }
                if (orderPayment.SubmittedTime == default)
                {
                    orderPayment.SubmittedTime = DateTime.UtcNow;
                }

                // Rebuilt for every payment; reusing one dictionary would make the Add calls in
                // either branch throw on the second item, since those keys would already be
                // present.
                parameters = new Dictionary<string, object>
                {
                    { "@applicationId", applicationId },
                    { "@orderId", orderPayment.OrderId },
                    { "@orderFormId", orderPayment.OrderFormId },
                    { "@description", orderPayment.Description },
                    { "@paymentDescriptionStatus", orderPayment.PaymentDescriptionStatus },
                    { "@billingAddressId", orderPayment.BillingAddressId },
                    { "@paymentMethodId", orderPayment.PaymentMethodId },
                    { "@paymentMethodName", orderPayment.PaymentMethodName },
                    { "@customerId", orderPayment.CustomerId },
                    { "@customerName", orderPayment.CustomerName },
                    { "@validationCode", orderPayment.ValidationCode },
                    { "@authorizationCode", orderPayment.AuthorizationCode },
                    { "@transactionType", orderPayment.TransactionType },
                    { "@transactionId", orderPayment.TransactionId },
                    { "@providerTransactionId", orderPayment.ProviderTransactionId },
                    { "@submittedTime", orderPayment.SubmittedTime },
                    { "@submittedUserId", orderPayment.SubmittedUserId },
                    { "@amount", orderPayment.Amount },
                    { "@paymentType", orderPayment.PaymentType },
                    { "@invoiceNumber", orderPayment.InvoiceNumber },
                    { "@status", orderPayment.Status },
                    { "@metaContentType", orderPayment.MetaContentType },
                    { "@metadataContent", orderPayment.MetadataContent },
                    { "@metadata", orderPayment.Metadata },
                    { "@isSync", orderPayment.IsSync },
                    { "@lastModifiedOnDate", DateTime.UtcNow },
                    { "@lastModifiedByUserId", actorId }
                };

                // exist is non-null only when FindAsync found the row under this applicationId,
                // which is why the UPDATE can match on PaymentId alone.
                if (exist != null)
                {
                    parameters.Add("@paymentId", exist.PaymentId);

                    strQuery = @" UPDATE BaseOrderFormPayments SET ";

                    strQuery += "ApplicationId=@applicationId,";
                    strQuery += "OrderId=@orderId,";
                    strQuery += "OrderFormId=@orderFormId,";
                    strQuery += "Description=@description,";
                    strQuery += "PaymentDescriptionStatus=@paymentDescriptionStatus,";
                    strQuery += "BillingAddressId=@billingAddressId,";
                    strQuery += "PaymentMethodId=@paymentMethodId,";
                    strQuery += "PaymentMethodName=@paymentMethodName,";
                    strQuery += "CustomerId=@customerId,";
                    strQuery += "CustomerName=@customerName,";
                    strQuery += "ValidationCode=@validationCode,";
                    strQuery += "AuthorizationCode=@authorizationCode,";
                    strQuery += "TransactionType=@transactionType,";
                    strQuery += "TransactionId=@transactionId,";
                    strQuery += "ProviderTransactionId=@providerTransactionId,";
                    strQuery += "SubmittedTime=@submittedTime,";
                    strQuery += "SubmittedUserId=@submittedUserId,";
                    strQuery += "Amount=@amount,";
                    strQuery += "PaymentType=@paymentType,";
                    strQuery += "InvoiceNumber=@invoiceNumber,";
                    strQuery += "Status=@status,";
                    strQuery += "MetaContentType=@metaContentType,";
                    strQuery += "MetadataContent=@metadataContent,";
                    strQuery += "Metadata=@metadata,";
                    strQuery += "IsSync=@isSync,";
                    strQuery += "LastModifiedOnDate=@lastModifiedOnDate,";
                    strQuery += "LastModifiedByUserId=@lastModifiedByUserId";

                    strQuery += " WHERE PaymentId=@paymentId ";

                    // Re-map values of `exist` and reuse it
                    exist.OrderId = orderPayment.OrderId;
                    exist.OrderFormId = orderPayment.OrderFormId;
                    exist.Description = orderPayment.Description;
                    exist.PaymentDescriptionStatus = orderPayment.PaymentDescriptionStatus;
                    exist.BillingAddressId = orderPayment.BillingAddressId;
                    exist.PaymentMethodId = orderPayment.PaymentMethodId;
                    exist.PaymentMethodName = orderPayment.PaymentMethodName;
                    exist.CustomerId = orderPayment.CustomerId;
                    exist.CustomerName = orderPayment.CustomerName;
                    exist.ValidationCode = orderPayment.ValidationCode;
                    exist.AuthorizationCode = orderPayment.AuthorizationCode;
                    exist.TransactionType = orderPayment.TransactionType;
                    exist.TransactionId = orderPayment.TransactionId;
                    exist.ProviderTransactionId = orderPayment.ProviderTransactionId;
                    exist.SubmittedTime = orderPayment.SubmittedTime;
                    exist.SubmittedUserId = orderPayment.SubmittedUserId;
                    exist.Amount = orderPayment.Amount;
                    exist.PaymentType = orderPayment.PaymentType;
                    exist.InvoiceNumber = orderPayment.InvoiceNumber;
                    exist.StatusEnumObj = orderPayment.StatusEnumObj;
                    exist.MetaContentType = orderPayment.MetaContentType;
                    exist.MetadataContentObjs = orderPayment.MetadataContentObjs;
                    exist.IsSync = orderPayment.IsSync;

                    // UpdateTracking is applied to the returned object only; the stored row's
                    // last-modified values come from the @lastModifiedOnDate and
                    // @lastModifiedByUserId parameters set above.
                    exist.UpdateTracking(actorId);
                }
                else
                {
                    // New rows take their creation values from the current UTC time and actorId,
                    // and the caller's own object becomes the returned entity, marked by both
                    // CreateTracking and UpdateTracking.
                    parameters.Add("@createdOnDate", DateTime.UtcNow);
                    parameters.Add("@createdByUserId", actorId);
                    parameters.Add("@paymentId", orderPayment.PaymentId);
                    exist = orderPayment;
                    exist.CreateTracking(actorId);
                    exist.UpdateTracking(actorId);

                    strQuery = @" INSERT INTO BaseOrderFormPayments (ApplicationId, PaymentId, OrderId, OrderFormId, Description, PaymentDescriptionStatus, BillingAddressId, PaymentMethodId, PaymentMethodName, CustomerId, CustomerName, ValidationCode, AuthorizationCode, TransactionType, TransactionId, ProviderTransactionId, SubmittedTime, SubmittedUserId, Amount, PaymentType, InvoiceNumber, Status, MetaContentType, MetadataContent, Metadata, IsSync, LastModifiedOnDate, LastModifiedByUserId, CreatedOnDate, CreatedByUserId) VALUES(@applicationId, @paymentId, @orderId, @orderFormId, @description, @paymentDescriptionStatus, @billingAddressId, @paymentMethodId, @paymentMethodName, @customerId, @customerName, @validationCode, @authorizationCode, @transactionType, @transactionId, @providerTransactionId, @submittedTime, @submittedUserId, @amount, @paymentType, @invoiceNumber, @status, @metaContentType, @metadataContent, @metadata, @isSync, @lastModifiedOnDate, @lastModifiedByUserId, @createdOnDate, @createdByUserId)";
                }

                // ExecuteAsync returns the affected row count; an UPDATE that matches nothing, for
                // example when the row is removed between FindAsync and this call, returns 0 and
                // that payment is left out of the result without an error.
                if (await connection.ExecuteAsync(strQuery, parameters, commandType: CommandType.Text) == 1)
                {
                    updated.Add(exist);
                }

                exist = null;
            }

            return updated;
        }
    }
}
