/*
 * Fixed string values for the order module: group types (cart, wishlist, order), the order number
 * prefix, and the three order form types.
 */
namespace GALREVAN.OrderService.Business.Constants
{
    public class OrderConstants
    {
        public const string OrderModuleName = "Order";
        public const string CartType = "Cart";
        public const string WishlistType = "Wishlist";
        /// <summary>
        /// Same value as OrderModuleName, so the two cannot be told apart by value alone.
        /// </summary>
        public const string OrderType = "Order";
        public const string OrderNumberPrefix = "PO";
        public const string FirstOrderFormType = "Default";
        public const string ReturnOrderFormType = "Returns";
        public const string ExchangeOrderFormType = "Exchange";
    }
}
