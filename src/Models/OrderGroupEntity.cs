/*
 * Bundles an order group with its forms, addresses, line items and payments as separate flat
 * collections, the shape IOrderGroupRepository returns for detail reads.
 */
using GALREVAN.OrderService.Entities;

namespace GALREVAN.OrderService.Business.Models
{
    public class OrderGroupEntity
    {
        public BaseOrderEntity OrderGroup { get; set; }
        public IEnumerable<BaseOrderFormEntity> OrderForms { get; set; }
        public IEnumerable<BaseOrderAddressEntity> Addresses { get; set; }
        public IEnumerable<BaseOrderLineItemEntity> LineItems { get; set; }
        public IEnumerable<BaseOrderFormPaymentEntity> Payments { get; set; }
    }
}
