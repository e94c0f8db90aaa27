/*
 * Carries the fields a caller sends to change an existing order payment, identified by OrderId and
 * an optional PaymentId. The value-type fields are nullable so each can be left unset, and the
 * MaxLength attributes cap string lengths when data-annotation validation runs.
 * MetadataContentObjs holds metadata values as objects and is marked NotMapped, so Entity
 * Framework does not map it to a column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Enums;

namespace GALREVAN.OrderService.Business
{
    public class OrderPaymentPatchUpdateModel : IMetadataContentObjs
    {
        public Guid OrderId { get; set; }
        public Guid? PaymentId { get; set; }
        public string Description { get; set; }
        public string PaymentDescriptionStatus { get; set; }
        public string BillingAddressId { get; set; }
        public Guid? PaymentMethodId { get; set; }
        [MaxLength(200)]
        public string PaymentMethodName { get; set; }
        [MaxLength(100)]
        public string CustomerId { get; set; }
        [MaxLength(200)]
        public string CustomerName { get; set; }
        public float? Amount { get; set; }
        [MaxLength(64)]
        public string ValidationCode { get; set; }
        [MaxLength(255)]
        public string AuthorizationCode { get; set; }
        [MaxLength(255)]
        public string TransactionType { get; set; }
        [MaxLength(255)]
        public string TransactionId { get; set; }
        [MaxLength(255)]
        public string ProviderTransactionId { get; set; }
        [MaxLength(512)]
        public string InvoiceNumber { get; set; }
        public int? PaymentType { get; set; }
        public PaymentStatusEnum? StatusEnumObj { get; set; }
        public string MetaContentType { get; set; }

        [NotMapped]
        public List<MetadataValue> MetadataContentObjs { get; set; }
    }
}
