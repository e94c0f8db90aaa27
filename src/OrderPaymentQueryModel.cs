/*
 * Holds the filters for listing order payments, on top of the paging fields inherited from
 * PaginationRequest and the metadata filters in MetaDataQueries. Status can be given as a single
 * value or as a list, and the date range as two optional bounds.
 */
using System;
using System.Collections.Generic;
using GALREVAN.Framework.Common;
using GALREVAN.Metadata.Models.Query;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Enums;

namespace GALREVAN.OrderService.Business
{
    public class OrderPaymentQueryModel : PaginationRequest, IListMetadataFilterQuery
    {
        public string CustomerId { get; set; }
        public Guid? PaymentMethodId { get; set; }
        public int? PaymentType { get; set; }
        public PaymentStatusEnum? StatusEnumObj { get; set; }
        public List<PaymentStatusEnum> StatusEnumObjs { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }

        public Guid? OrderId { get; set; }

        public List<string> TransactionIds { get; set; }

        public bool? RequiredTransactionId { get; set; }

        public List<MetadataFilterQuery> MetaDataQueries { get; set; }
    }
}
