/*
 * Carries the optional filters that the line-item repository's BuildQuery turns into conditions,
 * along with paging fields from PaginationRequest.
 */
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.Framework.Common;
using GALREVAN.Metadata.Models.Query;
using System;
using System.Collections.Generic;

namespace GALREVAN.OrderService.Business
{
    public class OrderLineItemQueryModel : PaginationRequest, IListMetadataFilterQuery
    {
        public virtual string CustomerId { get; set; }

        public virtual Guid? OrderId { get; set; }
        public virtual Guid? OrderFormId { get; set; }
        public virtual List<string> ListItemId { get; set; }
        /// <summary>
        /// When set, BuildQuery also appends this value to ListOrderStatusObj.
        /// </summary>
        public virtual OrderStatusEnum? OrderStatusObj { get; set; }
        public virtual List<OrderStatusEnum> ListOrderStatusObj { get; set; }
        
        /// <summary>
        /// A non-empty list switches BuildQuery to a raw SQL base query.
        /// </summary>
        public List<MetadataFilterQuery> MetaDataQueries { get; set; }
     
        public Guid? OrigLineItemId { get; set; }
    }
}
