/*
 * Derives request shapes from existing models: a cart line-item patch and CartModel, which reuses
 * OrderGroup unchanged.
 */
using GALREVAN.OrderService.Entities.Enums;
using System.Runtime.Serialization;

namespace GALREVAN.OrderService.Business
{
    public class LineItemCartPatchRequestModel : Models.OrderLineItemPatchUpdateModel
    {
        /// <summary>
        /// These overrides exist only to add IgnoreDataMember, which leaves the four order and
        /// customer fields out of data-contract serialization.
        /// </summary>
        [IgnoreDataMember]
        public override Guid? OrderId { get; set; }
        [IgnoreDataMember]
        public override Guid? OrderFormId { get; set; }
        [IgnoreDataMember]
        public override string CustomerId { get; set; }
        [IgnoreDataMember]
        public override string CustomerName { get; set; }
    }

    public class CartModel : OrderGroup, GALREVAN.OrderService.Entities.Interfaces.IOrderGroup
    {
    }
}
