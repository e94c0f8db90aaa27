/*
 * Carries a partial update for a transaction control period. Every value-type field is nullable,
 * unlike in the full request model, so null stays distinct from an explicit value. The upload
 * flags use shorter names than the full model, and the two allow flags appear only here. Name is
 * capped at 255 characters and MetaContentType at 50 by data annotations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Enums;

namespace GALREVAN.OrderService.Business
{
    public class TransactionControlPeriodPatchRequestModel
    {
        public virtual Guid Id { get; set; }
        [StringLength(255)]
        public virtual string Name { get; set; }
        public virtual DateTime? FromDate { get; set; }
        public virtual DateTime? ToDate { get; set; }
        public virtual TransactionControlPeriodStatusEnum? StatusEnumObj { get; set; }
        public virtual List<MetadataValue> MetadataObjs { get; set; }
        public virtual List<MetadataValue> MetadataContentObjs { get; set; }
        [StringLength(50)]
        public virtual string MetaContentType { get; set; }
        public virtual bool? IsCompletedUploadFile { get; set; }
        public virtual bool? IsErrorUploadFile { get; set; }
        public virtual bool? IsAllowToUploadFile { get; set; }
        public virtual bool? IsAllowToDownloadFile { get; set; }
    }
}
