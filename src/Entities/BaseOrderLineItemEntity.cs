using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Enums;

namespace GALREVAN.OrderService.Entities
{
    /// <summary>
    /// A row of BaseOrderLineItems: a line item of an order form.
    /// </summary>
    public class BaseOrderLineItemEntity : BaseApplicationEntity
    {
        [Key]
        public Guid LineItemId { get; set; }
        public Guid OrderId { get; set; }
        public Guid OrderFormId { get; set; }
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string Description { get; set; }
        public string ItemId { get; set; }
        public string ItemName { get; set; }
        public string ItemDescription { get; set; }
        public double Quantity { get; set; }
        public string Unit { get; set; }
        public double PlacedPrice { get; set; }
        public double ListPrice { get; set; }
        public double LineItemDiscountAmount { get; set; }
        public double OrderLevelDiscountAmount { get; set; }
        public double ExtendPrice { get; set; }
        public string ReturnReason { get; set; }
        public Guid OrigLineItemId { get; set; }
        public double ReturnQuantity { get; set; }
        public double SaleTax { get; set; }
        public Guid? TaxCategoryId { get; set; }
        public int Status { get; set; }
        public string MetaContentType { get; set; }
        public string MetadataContent { get; set; }
        public bool? IsSync { get; set; }

        [NotMapped]
        public OrderStatusEnum OrderStatusObj { get => (OrderStatusEnum)Status; set => Status = (int)value; }

        [NotMapped]
        public List<MetadataValue> MetadataContentObjs { get => JsonColumn.Read<List<MetadataValue>>(MetadataContent); set => MetadataContent = JsonColumn.Write(value); }
    }
}
