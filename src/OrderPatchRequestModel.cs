/*
 * Carries the fields a client can send to patch an order header. Unlike OrderGroup, the status is
 * nullable here, so a request can leave it out, and Type is the only member marked Required.
 */
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Enums;
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.OrderService.Business
{
    public class OrderPatchRequestModel
    {
        /// <summary>
        /// A plain Guid, so an omitted value defaults to Guid.Empty.
        /// </summary>
        public virtual Guid Id { get; set; }

        [MaxLength(255)]
        public virtual string Name { get; set; }
        [MaxLength(400)]
        public virtual string DisplayName { get; set; }
        [Required, MaxLength(30)]
        public virtual string Type { get; set; }
        public virtual string Description { get; set; }

        public virtual string SupplierAddressId { get; set; }
        public virtual string CustomerAddressId { get; set; }

        /// <summary>
        /// Nullable so an absent status can be told apart from the enum's zero value.
        /// </summary>
        public virtual OrderStatusEnum? StatusEnumObj { get; set; }
        public virtual List<MetadataValue> MetadataContentObjs { get; set; }
        public virtual List<MetadataValue> MetadataObjs { get; set; }
        public List<LabelsObj> LabelsObjs { get; set; }

        [StringLength(30)]
        public virtual string WorkflowState { get; set; }
        public virtual bool? IsSync { get; set; }
        public virtual string CustomerName { get; set; }
    }
}
