/*
 * Represents one line of an order form, tied to it by OrderId and OrderFormId and exposed through
 * the ILineItem interface. Prices, discounts and tax are doubles, unlike the decimal amounts on
 * OrderForm and OrderPayment. Most members are virtual, so derived types can override them.
 */
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Enums;
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.OrderService.Business
{
    public class OrderLineItem : BaseApplicationEntity, GALREVAN.OrderService.Entities.Interfaces.ILineItem
    {

        public virtual Guid OrderId { get; set; }
        public virtual Guid OrderFormId { get; set; }

        [StringLength(100)]
        public virtual string CustomerId { get; set; }
        [StringLength(200)]
        public virtual string CustomerName { get; set; }

        public virtual Guid LineItemId { get; set; }
        public virtual string Description { get; set; }
        /// <summary>
        /// MaxLength on these strings caps their length for data-annotation validation in the same
        /// way StringLength does elsewhere.
        /// </summary>
        [MaxLength(50)]
        public virtual string ItemId { get; set; }
        [MaxLength(255)]
        public virtual string ItemName { get; set; }
        [MaxLength(500)]
        public virtual string ItemDescription { get; set; }
        /// <summary>
        /// Unit starts as a fixed non-empty string and Quantity as 1, so a line created without
        /// either is treated as a single unit.
        /// </summary>
        public virtual string Unit { get; set; } = "tháng";
        public virtual double Quantity { get; set; } = 1;
        public virtual double PlacedPrice { get; set; }
        public virtual double ListPrice { get; set; }
        public virtual double LineItemDiscountAmount { get; set; }
        public virtual double OrderLevelDiscountAmount { get; set; }
        /// <summary>
        /// ExtendPrice is stored, not computed: with Quantity 2 and PlacedPrice 10, it stays 0
        /// until something sets it.
        /// </summary>
        public virtual double ExtendPrice { get; set; }
        public virtual double SaleTax { get; set; }

        public virtual OrderStatusEnum OrderStatusObj { get; set; }
        public virtual string MetaContentType { get; set; }
        public virtual List<MetadataValue> MetadataContentObjs { get; set; }
        public bool? IsSync { get; set; }
        public string Org { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value is Guid.Empty.
        /// </summary>
        public Guid OrigLineItemId { get; set; }
    }
}
