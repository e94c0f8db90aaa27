using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Enums;

namespace GALREVAN.OrderService.Entities
{
    /// <summary>
    /// A row of BaseOrders: a cart, a wishlist or an order.
    /// </summary>
    public class BaseOrderEntity : BaseApplicationEntity
    {
        [Key]
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string Description { get; set; }
        public string OrderNumber { get; set; }
        public string DisplayName { get; set; }
        public string AddressId { get; set; }
        public string SupplierAddressId { get; set; }
        public string CustomerAddressId { get; set; }
        public string BillingCurrency { get; set; }
        public byte Status { get; set; }
        public decimal? OrderFormsTotal { get; set; }
        public DateTime? CustomTermEndDate { get; set; }
        public DateTime? LastPaymentDate { get; set; }
        public DateTime? OrderDate { get; set; }
        public string MetaContentType { get; set; }
        public string MetadataContent { get; set; }
        public string Metadata { get; set; }
        public string LabelsJson { get; set; }
        public string WorkflowState { get; set; }
        public bool? IsSync { get; set; }
        public string CreatedChannel { get; set; }

        [NotMapped]
        public OrderStatusEnum StatusEnumObj { get => (OrderStatusEnum)Status; set => Status = (byte)value; }

        [NotMapped]
        public List<MetadataValue> MetadataObjs { get => JsonColumn.Read<List<MetadataValue>>(Metadata); set => Metadata = JsonColumn.Write(value); }

        [NotMapped]
        public List<MetadataValue> MetadataContentObjs { get => JsonColumn.Read<List<MetadataValue>>(MetadataContent); set => MetadataContent = JsonColumn.Write(value); }

        [NotMapped]
        public List<LabelsObj> LabelsObjs { get => JsonColumn.Read<List<LabelsObj>>(LabelsJson); set => LabelsJson = JsonColumn.Write(value); }
    }
}
