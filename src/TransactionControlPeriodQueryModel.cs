using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities.Enums;

namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Filters of a reconciliation period search, plus paging.
    /// </summary>
    public class TransactionControlPeriodQueryModel : PaginationRequest
    {
        public string Type { get; set; }
        public TransactionControlPeriodStatusEnum? StatusEnumObj { get; set; }
        public DateTime? CreatedOnDate { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
    }
}
