using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.Framework.Entities.Metadata;

namespace GALREVAN.OrderService.Entities
{
    /// <summary>
    /// A row of BaseOrderForms: one form of an order with its money totals.
    /// </summary>
    public class BaseOrderFormEntity : BaseApplicationEntity
    {
        [Key]
        public Guid OrderFormId { get; set; }
        public Guid OrderId { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string OrderNumber { get; set; }
        public string BillingAddressId { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal SubTotal { get; set; }
        public decimal ShippingTotal { get; set; }
        public decimal HandlingTotal { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal Total { get; set; }
        public decimal AuthorizedPaymentTotal { get; set; }
        public decimal CapturedPaymentTotal { get; set; }
        public string Description { get; set; }
        public int Status { get; set; }
        public string Metadata { get; set; }
        public string MetaContentType { get; set; }
        public string MetadataContent { get; set; }
        public bool? IsSync { get; set; }

        [NotMapped]
        public StatusEnum StatusObj { get => (StatusEnum)Status; set => Status = (int)value; }

        [NotMapped]
        public List<MetadataValue> MetadataObjs { get => JsonColumn.Read<List<MetadataValue>>(Metadata); set => Metadata = JsonColumn.Write(value); }

        [NotMapped]
        public List<MetadataValue> MetadataContentObjs { get => JsonColumn.Read<List<MetadataValue>>(MetadataContent); set => MetadataContent = JsonColumn.Write(value); }
    }
}
