/*
 * Models a whole order: header data such as number, customer, currency, dates, status and workflow
 * state, plus its addresses and order forms exposed through the IOrderGroup interface. Addresses
 * and OrderForms are read-only interface views over AddressEntities and OrderFormEntities, which
 * the constructor sets to empty lists. CartModel derives from this class, so a cart carries the
 * same shape.
 */
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Enums;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace GALREVAN.OrderService.Business
{
    public class OrderGroup : BaseEntity, GALREVAN.OrderService.Entities.Interfaces.IOrderGroup
    {
        public OrderGroup()
        {
            AddressEntities = new List<OrderAddress>();
            OrderFormEntities = new List<OrderForm>();
        }
        public Guid Id { get; set; }

        [StringLength(255)]
        public string Name { get; set; }
        /// <summary>
        /// IgnoreDataMember makes data-contract serializers leave Type out, although it still
        /// carries a length limit for validation.
        /// </summary>
        [StringLength(30)]
        [IgnoreDataMember]
        public string Type { get; set; }
        [StringLength(20)]
        public string OrderNumber { get; set; }
        [StringLength(100)]
        public string DisplayName { get; set; }
        public string Description { get; set; }
        [StringLength(100)]
        public string CustomerId { get; set; }
        [StringLength(200)]
        public string CustomerName { get; set; }

        /// <summary>
        /// AddressId is capped at 64 characters, while SupplierAddressId and CustomerAddressId have
        /// no limit; all three are plain strings rather than typed keys.
        /// </summary>
        [StringLength(64)]
        public virtual string AddressId { get; set; }
        public virtual string SupplierAddressId { get; set; }
        public virtual string CustomerAddressId { get; set; }

        [StringLength(10)]
        public string BillingCurrency { get; set; }
        /// <summary>
        /// OrderFormsTotal is a stored, nullable figure; nothing here sums it from the order forms,
        /// so it can differ from their Total values.
        /// </summary>
        public virtual decimal? OrderFormsTotal { get; set; }
        public virtual DateTime? CustomTermEndDate { get; set; }
        public virtual DateTime? LastPaymentDate { get; set; }
        public virtual DateTime? OrderDate { get; set; }

        /// <summary>
        /// Non-nullable, so a new instance starts at the enum's zero value.
        /// </summary>
        public OrderStatusEnum StatusEnumObj { get; set; }

        public List<MetadataValue> MetadataObjs { get; set; }
        public List<MetadataValue> MetadataContentObjs { get; set; }
        public virtual string CreatedChannel { get; set; }
        public string MetaContentType { get; set; }
        /// <summary>
        /// LabelsObjs and both metadata lists have no initializer and are null on a new instance.
        /// </summary>
        public List<LabelsObj> LabelsObjs { get; set; }

        [StringLength(30)]
        public string WorkflowState { get; set; }
        [StringLength(50)]
        public string TrackingNumber { get; set; }
        public bool? IsSync { get; set; }
        /// <summary>
        /// Each read returns the current AddressEntities reference typed as the interface;
        /// assigning null to AddressEntities makes Addresses null.
        /// </summary>
        public IEnumerable<GALREVAN.OrderService.Entities.Interfaces.IOrderAddress> Addresses => AddressEntities;
        public IEnumerable<GALREVAN.OrderService.Entities.Interfaces.IOrderForm> OrderForms => OrderFormEntities;

        public IEnumerable<OrderAddress> AddressEntities { get; set; }
        public IEnumerable<OrderForm> OrderFormEntities { get; set; }
    }
}
