/*
 * Builds order cache keys as the prefix, then the application id with no separator, a dash, and
 * the order id.
 */
namespace GALREVAN.OrderService.Business
{
    public static class OrderCacheHelper
    {
        public const string OrderCachePrefix = "GALREVAN-Order";

        public static string BuildCacheKey(Guid applicationId, OrderId orderId)
        {
            return $"{OrderCachePrefix}{applicationId}-{orderId}";
        }
    }
}
