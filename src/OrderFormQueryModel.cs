/*
 * Adds an optional status filter to the paging request used for listing order forms.
 */
using GALREVAN.Framework.Entities.Enums;

namespace GALREVAN.OrderService.Business
{
    public class OrderFormQueryModel : GALREVAN.Framework.Common.PaginationRequest
    {
        public virtual StatusEnum? StatusObj { get; set; }
    }
}
