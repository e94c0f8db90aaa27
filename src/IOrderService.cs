using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Business.Models;
using GALREVAN.OrderService.Entities.Interfaces;

namespace GALREVAN.OrderService.Business;

/// <summary>
/// Provides the business unit of work on order
/// </summary>
public interface IOrderService
{
    /// <summary>
    /// Message keys for lookups that find nothing. Callers may match on these strings, so keep the
    /// values stable.
    /// </summary>
    public const string Message_OrderNotFound = "OrderNotFound";
    public const string Message_OrderFormNotFound = "OrderFormNotFound";
    public const string Message_OrderPaymentNotFound = "OrderPaymentNotFound";
    public const string Message_OrderLineItemNotFound = "OrderLineItemNotFound";

    #region *** Orders ***
    /// <summary>
    /// Query orders
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="queryModel">The QueryModel</param>
    Task<Pagination<IOrderGroup>> GetAllAsync(Guid applicationId, BaseOrderQueryModel queryModel);

    /// <summary>
    /// Query orders for current user
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="queryModel">The QueryModel</param>
    /// <param name="actor">The user who request get orders</param>
    Task<Pagination<IOrderGroup>> GetAllByUser(Guid applicationId, BaseOrderQueryModel queryModel, RequestUser actor);

    /// <summary>
    /// Get all orders of a customer (this method will ignore filter options of OrderGroupQueryModel)
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="customerId">The customer's Id</param>
    Task<Pagination<IOrderGroup>> GetAllByCustomerIdAsync(Guid applicationId, string customerId);

    /// <summary>
    /// Get all customer order that filtered by OrderGroupQueryModel
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="customerId">The customer's Id</param>
    /// <param name="queryModel">The QueryModel</param>
    Task<Pagination<IOrderGroup>> GetAllByCustomerIdAsync(Guid applicationId, string customerId, BaseOrderQueryModel queryModel);
    #endregion

    #region *** Payments ***
    /// <summary>
    /// Query payments
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="queryModel">The QueryModel</param>
    Task<Pagination<OrderPayment>> GetAllPaymentsAsync(Guid applicationId, OrderPaymentQueryModel queryModel);

    /// <summary>
    /// Query payments for current user
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="queryModel">The QueryModel</param>
    /// <param name="actor">The user who request get orders</param>
    Task<Pagination<OrderPayment>> GetAllUserPaymentsAsync(Guid applicationId, OrderPaymentQueryModel queryModel, RequestUser actor);
    #endregion

    /// <summary>
    /// Get the list of order forms of an order defined by order's id
    /// </summary>
    Task<IEnumerable<IOrderForm>> GetOrderFormsAsync(Guid applicationId, OrderId orderId);

    /// <summary>
    /// Get the list of line items of an order form defined by order's id and order form's id
    /// </summary>
    Task<IEnumerable<ILineItem>> GetOrderLineItemsAsync(Guid applicationId, OrderId orderId, OrderFormId orderFormId);

    /// <summary>
    /// Get the list of order addresses of an order defined by order's id
    /// </summary>
    Task<IEnumerable<IOrderAddress>> GetOrderAddressesAsync(Guid applicationId, OrderId orderId);

    /// <summary>
    /// Get the list of payments of an order form defined by order's id and order form's id
    /// </summary>
    Task<IEnumerable<IPayment>> GetOrderPaymentsAsync(Guid applicationId, OrderId orderId, OrderFormId orderFormId);

    /// <summary>
    /// Find an order by id, order detail is not includes
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order id</param>
    Task<IOrderGroup> FindAsync(Guid applicationId, OrderId orderId);

    /// <summary>
    /// Find an order by id and ignore cache if requested
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order id</param>
    /// <param name="ignoreCache">This value will set to true to ignore the cache and set to false to use cache to get order</param>
    Task<IOrderGroup> FindAsync(Guid applicationId, OrderId orderId, bool ignoreCache);

    /// <summary>
    /// Find an order by order number, order detail is not includes
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderNumber">The order number</param>
    Task<IOrderGroup> FindAsync(Guid applicationId, string orderNumber);

    /// <summary>
    /// Find an order for current user
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="id">The order id</param>
    /// <param name="actor">The user who request get order</param>
    Task<IOrderGroup> FindByUserAsync(Guid applicationId, Guid id, RequestUser actor);

    /// <summary>
    /// Find an order by user and get all details if requested
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="id">The order id</param>
    /// <param name="isGetAllDetail">set to true to get all detail, otherwise set to false</param>
    /// <param name="actor">The user who request get order</param>
    Task<IOrderGroup> FindByUserAsync(Guid applicationId, Guid id, bool isGetAllDetail, RequestUser actor);

    /// <summary>
    /// This a specific method for order UI.
    /// In other case, you should use general method for find order details
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order id</param>
    Task<OrderGroup> FindOrderGroupDetailAsync(Guid applicationId, Guid orderId);

    /// <summary>
    /// Find an order form by order id and order form id
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order id</param>
    /// <param name="orderFormId">The order form id</param>
    Task<IOrderForm> FindOrderFormAsync(Guid applicationId, OrderId orderId, OrderFormId orderFormId);

    /// <summary>
    /// Find an order form by order id and order form type
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order id</param>
    /// <param name="orderType">The order form type</param>
    Task<IOrderForm> FindByTypeAsync(Guid applicationId, OrderId orderId, string orderType);

    /// <summary>
    /// Find an order form by payment id
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="paymentId">The payment id</param>
    Task<IOrderForm> FindOrderFormByPaymentAsync(Guid applicationId, OrderPaymentId paymentId);

    /// <summary>
    /// Find an order form by payment id
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="paymentId">The payment id</param>
    /// <param name="getLineItems">Set to true to load LineItems otherwise Set to false</param>
    Task<IOrderForm> FindOrderFormByPaymentAsync(Guid applicationId, OrderPaymentId paymentId, bool getLineItems);

    /// <summary>
    /// Find a line item by order id, order form id and line item id
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order id</param>
    /// <param name="orderFormId">The order form id</param>
    /// <param name="lineItemId">The line item id</param>
    Task<ILineItem> FindOrderLineItemAsync(Guid applicationId, OrderId orderId, OrderFormId orderFormId, OrderLineItemId lineItemId);

    /// <summary>
    /// Find an order address by order id and address id
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order id</param>
    /// <param name="addressId">The order's address id</param>
    Task<IOrderAddress> FindOrderAddressAsync(Guid applicationId, OrderId orderId, OrderAddressId addressId);

    /// <summary>
    /// Find an order payment by order id, order form id and payment id
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order id</param>
    /// <param name="orderFormId">The order form id</param>
    /// <param name="paymentId">The payment id</param>
    Task<IPayment> FindOrderPaymentAsync(Guid applicationId, OrderId orderId, OrderFormId orderFormId, OrderPaymentId paymentId);

    /// <summary>
    /// Find an order payment by payment id
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="paymentId">The payment id</param>
    Task<IPayment> FindOrderPaymentAsync(Guid applicationId, OrderPaymentId paymentId);

    /// <summary>
    /// Save an order, only orderForms are saved if order's detail are not empty
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="order">an order instance</param>
    /// <param name="actor">The user who performs operation</param>
    /// <returns>the saved order</returns>
    Task<IOrderGroup> SaveAsync(Guid applicationId, IOrderGroup order, RequestUser actor);

    /// <summary>
    /// Save an order, all order details are saved if option 'isSaveAllDetail' is requested
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="order">an order instance</param>
    /// <param name="isSaveAllDetails">Set to true to save all details, otherwise set to false</param>
    /// <param name="actor">The user who performs operation</param>
    /// <returns>the saved order</returns>
    Task<IOrderGroup> SaveAsync(Guid applicationId, IOrderGroup order, bool isSaveAllDetails, RequestUser actor);

    /// <summary>
    /// Save many orders, only orderForms are saved if order's detail are not empty
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orders">the list of orders</param>
    /// <param name="actor">The user who perform operation</param>
    Task<IEnumerable<IOrderGroup>> SaveAsync(Guid applicationId, IEnumerable<IOrderGroup> orders, RequestUser actor);

    /// <summary>
    /// Save many orders, all order details are saved if option 'isSaveAllDetail' is requested
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orders">the list of orders</param>
    /// <param name="isSaveAllDetails">Set to true to save all details, otherwise set to false</param>
    /// <param name="actor">The user who perform operation</param>
    Task<IEnumerable<IOrderGroup>> SaveAsync(Guid applicationId, IEnumerable<IOrderGroup> orders, bool isSaveAllDetails, RequestUser actor);

    /// <summary>
    /// Save an order detail (this method should ignore the OrderGroup property in order details like ILineItem, IOrderForm, IPayment..)
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="order">an order instance</param>
    /// <param name="actor">The user who performs operation</param>
    /// <returns>the saved order</returns>
    Task<IOrderGroup> SaveOrderDetailAsync(Guid applicationId, IOrderGroup order, RequestUser actor);

    /// <summary>
    /// Save the list of order detail (this method should ignore the OrderGroup property in order details like ILineItem, IOrderForm, IPayment..)
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orders">The order instance</param>
    /// <param name="actor">The user who performs operation</param>
    /// <returns>the saved order</returns>
    Task<IEnumerable<IOrderGroup>> SaveOrderDetailAsync(Guid applicationId, IEnumerable<IOrderGroup> orders, RequestUser actor);

    /// <summary>
    /// Save the list of order forms of an order defined by order's id and Delete all exist forms 
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order id</param>
    /// <param name="orderForms">The list of order form instance</param>
    /// <param name="actor">The user who performs operation</param>
    Task<IEnumerable<IOrderForm>> SaveOrderFormsAsync(Guid applicationId, OrderId orderId, IEnumerable<IOrderForm> orderForms, RequestUser actor);

    /// <summary>
    /// Save the list of order forms of an order defined by order's id and delete exist forms if requested
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order id</param>
    /// <param name="orderForms">The list of order form instance</param>
    /// <param name="deleteExistForms">Set to true to delete all exist forms, otherwise set to false</param>
    /// <param name="actor">The user who performs operation</param>
    Task<IEnumerable<IOrderForm>> SaveOrderFormsAsync(Guid applicationId, OrderId orderId, IEnumerable<IOrderForm> orderForms, bool deleteExistForms, RequestUser actor);

    /// <summary>
    /// Remove an order form by order id and order form id
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order id</param>
    /// <param name="orderFormId">order form Id</param>
    /// <param name="actor">The user who performs operation</param>
    Task<IOrderForm> RemoveOrderFormAsync(Guid applicationId, OrderId orderId, OrderFormId orderFormId, RequestUser actor);

    /// <summary>
    /// Remove an order form by order id and order type
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order id</param>
    /// <param name="orderType">order form type</param>
    /// <param name="actor">The user who performs operation</param>
    Task<IOrderForm> RemoveOrderFormAsync(Guid applicationId, OrderId orderId, string orderType, RequestUser actor);

    /// <summary>
    /// Save the list of order address of an order defined by order's id and Delete all exist addresses
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order id</param>
    /// <param name="orderAddresses">The list of order address instance</param>
    /// <param name="actor">The user who performs operation</param>
    Task<IEnumerable<IOrderAddress>> SaveOrderAddressesAsync(Guid applicationId, OrderId orderId, IEnumerable<IOrderAddress> orderAddresses, RequestUser actor);

    /// <summary>
    /// Save the list of order address of an order defined by order's id and delete exist address if requested
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order id</param>
    /// <param name="orderAddresses">The list of order address instance</param>
    /// <param name="deleteExistAddresses">Set to true to delete all exist address, otherwise set to false</param>
    /// <param name="actor">The user who performs operation</param>
    Task<IEnumerable<IOrderAddress>> SaveOrderAddressesAsync(Guid applicationId, OrderId orderId, IEnumerable<IOrderAddress> orderAddresses, bool deleteExistAddresses, RequestUser actor);

    /// <summary>
    /// Save the list of line item of an order defined by order's id and order form id and Delete all exist line items
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order id</param>
    /// <param name="orderFormId">The order form id</param>
    /// <param name="orderLineItems">The list of line item instance</param>
    /// <param name="actor">The user who performs operation</param>
    Task<IEnumerable<ILineItem>> SaveOrderLineItemAsync(Guid applicationId, OrderId orderId, OrderFormId orderFormId, IEnumerable<ILineItem> orderLineItems, RequestUser actor);

    /// <summary>
    /// Save the list of line item of an order defined by order's id and order form id and delete exist line items if requested
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order id</param>
    /// <param name="orderFormId">The order form id</param>
    /// <param name="orderLineItems">The list of line item instance</param>
    /// <param name="deleteExistLineItems">Set to true to delete all exist line items, otherwise set to false</param>
    /// <param name="actor">The user who performs operation</param>
    Task<IEnumerable<ILineItem>> SaveOrderLineItemAsync(Guid applicationId, OrderId orderId, OrderFormId orderFormId, IEnumerable<ILineItem> orderLineItems, bool deleteExistLineItems, RequestUser actor);

    /// <summary>
    /// Save the list of payment of an order defined by order's id and order form id and Delete all exist payments
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order id</param>
    /// <param name="orderFormId">The order form id</param>
    /// <param name="payments">The list of payment instance</param>
    /// <param name="actor">The user who performs operation</param>
    Task<IEnumerable<IPayment>> SaveOrderPaymentsAsync(Guid applicationId, OrderId orderId, OrderFormId orderFormId, IEnumerable<IPayment> payments, RequestUser actor);

    /// <summary>
    /// Save the list of payment of an order defined by order's id and order form id and delete exist payment if requested
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order id</param>
    /// <param name="orderFormId">The order form id</param>
    /// <param name="payments">The list of payment instance</param>
    /// <param name="deleteExistPayments">Set to true to delete all exist payments, otherwise set to false</param>
    /// <param name="actor">The user who performs operation</param>
    Task<IEnumerable<IPayment>> SaveOrderPaymentsAsync(Guid applicationId, OrderId orderId, OrderFormId orderFormId, IEnumerable<IPayment> payments, bool deleteExistPayments, RequestUser actor);

    /// <summary>
    /// Perform patch update on an order model (only fields in patch request will be updated)
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="order">The order instance</param>
    /// <param name="actor">The user who performs operation</param>
    ///<remarks>Only update order if newer, if does not exist do nothing</remarks>
    Task<IOrderGroup> PatchUpdateAsync(Guid applicationId, OrderPatchRequestModel order, RequestUser actor);

    /// <summary>
    /// Perform patch update on list of order model (only fields in patch request will be updated)
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orders">The list of order instance</param>
    /// <param name="actor">The user who performs operation</param>
    ///<remarks>Only update order if newer, if does not exist do nothing</remarks>
    Task<IEnumerable<IOrderGroup>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderPatchRequestModel> orders, RequestUser actor);

    /// <summary>
    /// Perform patch update on list of orderform model (only fields in patch request will be updated)
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order Id</param>
    /// <param name="orderForms">The list of orderform instance</param>
    /// <param name="actor">The user who performs operation</param>
    ///<remarks>Only update if newer, if does not exist do nothing</remarks>
    Task<IEnumerable<IOrderForm>> PatchUpdateOrderFormAsync(Guid applicationId, OrderId orderId, IEnumerable<OrderFormPatchUpdateModel> orderForms, RequestUser actor);

    /// <summary>
    /// Perform patch update on list of lineitem model (only fields in patch request will be updated)
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order Id</param>
    /// <param name="orderLineItems">The list of lineItem instance</param>
    /// <param name="actor">The user who performs operation</param>
    ///<remarks>Only update lineitem if newer, if does not exist do nothing</remarks>
    Task<IEnumerable<ILineItem>> PatchUpdateOrderLineItemAsync(Guid applicationId, OrderId orderId, IEnumerable<OrderLineItemPatchUpdateModel> orderLineItems, RequestUser actor);

    /// <summary>
    /// Perform patch update on list of order address model (only fields in patch request will be updated)
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order Id</param>
    /// <param name="orderAddresses">The list of order address instance</param>
    /// <param name="actor">The user who performs operation</param>
    ///<remarks>Only update if newer, if does not exist do nothing</remarks>
    Task<IEnumerable<IOrderAddress>> PatchUpdateOrderAddressesByOrderAsync(Guid applicationId, OrderId orderId, IEnumerable<OrderAddressPatchUpdateModel> orderAddresses, RequestUser actor);

    /// <summary>
    /// Perform patch update on list of payment model (only fields in patch request will be updated)
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order Id</param>
    /// <param name="orderPayments">The list of payment instance</param>
    /// <param name="actor">The user who performs operation</param>
    ///<remarks>Only update if newer, if does not exist do nothing</remarks>
    Task<IEnumerable<IPayment>> PatchUpdateOrderPaymentsByOrderAsync(Guid applicationId, OrderId orderId, IEnumerable<OrderPaymentPatchUpdateModel> orderPayments, RequestUser actor);

    /// <summary>
    /// Delete an order by orderId
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">The order id</param>
    /// <param name="actor">The user who performs operation</param>
    Task<IOrderGroup> DeleteAsync(Guid applicationId, OrderId orderId, RequestUser actor);

    /// <summary>
    /// Delete the order cache
    /// </summary>
    /// <param name="applicationId">The application Id</param>
    /// <param name="orderId">OrderId instance</param>
    void InvalidCache(Guid applicationId, OrderId orderId);

    /// <summary>
    /// Get an existing order number or create a new one if the order number doesn't exist
    /// </summary>
    Task<string> GetOrCreateOrderNumber(Guid applicationId, IOrderGroup orderGroup);
}
