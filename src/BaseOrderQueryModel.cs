/*
 * Carries the filter criteria for listing orders, together with paging inherited from
 * PaginationRequest and metadata filters through IListMetadataFilterQuery. Every criterion is
 * nullable or a reference type, so an unset criterion can be told apart from one that was sent.
 * The class only holds values and applies no filtering itself.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Metadata.Models.Query;
using GALREVAN.OrderService.Entities.Enums;

namespace GALREVAN.OrderService.Business
{
    public class BaseOrderQueryModel : PaginationRequest, IListMetadataFilterQuery
    {
        public string Type { get; set; }
        public OrderStatusEnum? StatusEnumObj { get; set; }
        public bool? IsSync { get; set; }
        public List<string> WorkflowStates { get; set; }
        public string CustomerId { get; set; }
        /// <summary>
        /// Date criteria come in From/To pairs that bound one field each, and nothing here checks
        /// that From precedes To.
        /// </summary>
        public DateTime? CreateOnDateFrom { get; set; }
        public DateTime? CreateOnDateTo { get; set; }
        public DateTime? LastModifiedOnDateFrom { get; set; }
        public DateTime? LastModifiedOnDateTo { get; set; }
        public DateTime? CustomTermEndDateFrom { get; set; }
        public DateTime? CustomTermEndDateTo { get; set; }
        public DateTime? LastPaymentDateFrom { get; set; }
        public DateTime? LastPaymentDateTo { get; set; }
        public DateTime? OrderDate { get; set; }
        public DateTime? OrderDateFrom { get; set; }
        public DateTime? OrderDateTo { get; set; }
        public DateTime? OrderDateMonth { get; set; }
        public decimal? OrderFormsTotal { get; set; }
        public Guid? CreatedByUserId { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public string CreatedChannel { get; set; }

        /// <summary>
        /// Has no initializer, so it is null on a new instance until a caller assigns it.
        /// </summary>
        public List<MetadataFilterQuery> MetaDataQueries { get; set; }
    }
}
