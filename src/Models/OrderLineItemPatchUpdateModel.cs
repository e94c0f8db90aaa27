using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GALREVAN.OrderService.Business.Models
{
    /// <summary>
    /// Partial update for one line item: only LineItemId is required, the rest nullable. Text
    /// lengths are capped by attributes, and status and metadata are marked NotMapped.
    /// </summary>
    public class OrderLineItemPatchUpdateModel : IMetadataContentObjs
    {
        public virtual Guid? OrderId { get; set; }
        public virtual Guid? OrderFormId { get; set; }
        public virtual string? CustomerId { get; set; }
        public virtual string? CustomerName { get; set; }
        /// <summary>
        /// The one non-nullable identifier.
        /// </summary>
        public virtual Guid LineItemId { get; set; }
        public virtual string? Description { get; set; }
        /// <summary>
        /// Length caps: item id 50, name 255, description 500.
        /// </summary>
        [MaxLength(50)]
        public virtual string? ItemId { get; set; }
        [MaxLength(255)]
        public virtual string? ItemName { get; set; }
        [MaxLength(500)]
        public virtual string? ItemDescription { get; set; }
        public virtual string? Unit { get; set; }
        /// <summary>
        /// Quantity is a double, not a decimal.
        /// </summary>
        public virtual double? Quantity { get; set; }
        /// <summary>
        /// NotMapped excludes this property from Entity Framework column mapping, as with the
        /// metadata list below.
        /// </summary>
        [NotMapped]
        public virtual OrderStatusEnum? StatusObj { get; set; }
        public string MetaContentType { get; set; }
        [NotMapped]
        public List<MetadataValue> MetadataContentObjs { get; set; }
    }
}
