/*
 * A paging and sort request for order address queries, adding no members.
 */
using GALREVAN.Framework.Common;

namespace GALREVAN.OrderService.Business
{
    public class OrderAddressQueryModel : PaginationRequest
    {
    }
}
