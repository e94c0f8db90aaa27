using GALREVAN.Framework.Entities.Enums;
using GALREVAN.Framework.Entities.Metadata;
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.OrderService.Business.Models
{
    /// <summary>
    /// Partial update for one order form: the form id is required, while order, totals and status
    /// are nullable and stay null when not set. Metadata is carried through IMetadataContentObjs.
    /// </summary>
    public class OrderFormPatchUpdateModel : IMetadataContentObjs
    {
        /// <summary>
        /// Nullable, whereas OrderFormId is required.
        /// </summary>
        public Guid? OrderId { get; set; }
        public Guid OrderFormId { get; set; }
        [StringLength(64)]
        public string OrderNumber { get; set; }
        [StringLength(64)]
        public string Name { get; set; } = "Default";
        [StringLength(64)]
        public string BillingAddressId { get; set; }
        /// <summary>
        /// The monetary fields are nullable decimals.
        /// </summary>
        public decimal? DiscountAmount { get; set; }
        public decimal? SubTotal { get; set; }
        public decimal? ShippingTotal { get; set; }
        public decimal? HandlingTotal { get; set; }
        public decimal? TaxTotal { get; set; }
        public decimal? Total { get; set; }
        public decimal? AuthorizedPaymentTotal { get; set; }
        public decimal? CapturedPaymentTotal { get; set; }
        public virtual StatusEnum? StatusObj { get; set; }
        public string MetaContentType { get; set; }
        public List<MetadataValue> MetadataContentObjs { get; set; }
    }
}
