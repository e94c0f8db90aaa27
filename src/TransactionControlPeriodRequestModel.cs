/*
 * Carries a complete transaction control period as input. Name, FromDate and ToDate are marked
 * Required, with Name limited to 255 characters and MetaContentType to 50, while Type has no
 * length limit. StatusEnumObj and both upload flags are non-nullable, so an omitted one takes its
 * type's default value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Enums;

namespace GALREVAN.OrderService.Business
{
    public class TransactionControlPeriodRequestModel
    {
        public virtual Guid Id { get; set; }
        [Required]
        [StringLength(255)]
        public virtual string Name { get; set; }
        public virtual string Type { get; set; }
        [Required]
        public virtual DateTime FromDate { get; set; }
        [Required]
        public virtual DateTime ToDate { get; set; }
        public virtual TransactionControlPeriodStatusEnum StatusEnumObj { get; set; }
        public virtual List<MetadataValue> MetadataObjs { get; set; }
        public virtual List<MetadataValue> MetadataContentObjs { get; set; }
        [StringLength(50)]
        public virtual string MetaContentType { get; set; }
        public virtual bool IsCompletedUploadTransactionControlFile { get; set; }
        public virtual bool IsErrorUploadTransactionControlFile { get; set; }
    }
}
