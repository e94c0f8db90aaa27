/*
 * Represents one form within an order, holding its totals, status and metadata, and exposing its
 * line items and payments through the IOrderForm interface. LineItems and Payments are read-only
 * views over LineItemEntities and PaymentEntities, so replacing either entity collection changes
 * what the interface returns. The constructor sets both collections to empty lists, so a new
 * instance never starts with them null.
 */
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Enums;
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.OrderService.Business
{
    public class OrderForm : BaseApplicationEntity, GALREVAN.OrderService.Entities.Interfaces.IOrderForm
    {
        public OrderForm()
        {
            LineItemEntities = new List<OrderLineItem>();
            PaymentEntities = new List<OrderPayment>();
        }
        public Guid OrderId { get; set; }
        public Guid OrderFormId { get; set; }

        [StringLength(30)]
        public string Type { get; set; }

        [StringLength(30)]
        public string Name { get; set; }
        /// <summary>
        /// BillingAddressId is a string, unlike the Guid keys OrderId and OrderFormId.
        /// </summary>
        public string BillingAddressId { get; set; }
        [StringLength(50)]
        public string OrderNumber { get; set; }

        /// <summary>
        /// Amounts use decimal, and nothing in this class derives Total from the subtotal,
        /// shipping, handling, tax or discount values.
        /// </summary>
        public decimal DiscountAmount { get; set; }

        public decimal SubTotal { get; set; }
        public decimal ShippingTotal { get; set; }
        public decimal HandlingTotal { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal Total { get; set; }
        public decimal AuthorizedPaymentTotal { get; set; }
        public decimal CapturedPaymentTotal { get; set; }

        public OrderStatusEnum StatusObj { get; set; }

        public List<MetadataValue> MetadataObjs { get; set; }
        public List<MetadataValue> MetadataContentObjs { get; set; }

        public string MetaContentType { get; set; }
        public bool? IsSync { get; set; }
        /// <summary>
        /// Expression-bodied, so each read returns the current LineItemEntities reference; if
        /// LineItemEntities is set to null, LineItems is null as well.
        /// </summary>
        public IEnumerable<GALREVAN.OrderService.Entities.Interfaces.ILineItem> LineItems => LineItemEntities;
        public IEnumerable<GALREVAN.OrderService.Entities.Interfaces.IPayment> Payments => PaymentEntities;

        /// <summary>
        /// Settable, so a caller or mapper can replace the empty lists from the constructor,
        /// including with null.
        /// </summary>
        public IEnumerable<OrderLineItem> LineItemEntities { get; set; }
        public IEnumerable<OrderPayment> PaymentEntities { get; set; }

    }
}
