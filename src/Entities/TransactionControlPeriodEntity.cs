using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities.Enums;

namespace GALREVAN.OrderService.Entities
{
    /// <summary>
    /// A reconciliation period: the dates whose payments are checked against one imported file.
    /// </summary>
    public class TransactionControlPeriodEntity : BaseApplicationEntity
    {
        [Key]
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public int Status { get; set; }
        public string Metadata { get; set; }
        public string MetadataContent { get; set; }
        public string MetaContentType { get; set; }
        public bool IsCompletedUploadFile { get; set; }
        public bool? IsErrorUploadFile { get; set; }
        public bool? IsAllowToUploadFile { get; set; }
        public bool? IsAllowToDownloadFile { get; set; }

        [NotMapped]
        public TransactionControlPeriodStatusEnum StatusEnumObj { get => (TransactionControlPeriodStatusEnum)Status; set => Status = (int)value; }

        [NotMapped]
        public List<MetadataValue> MetadataObjs { get => JsonColumn.Read<List<MetadataValue>>(Metadata); set => Metadata = JsonColumn.Write(value); }

        [NotMapped]
        public List<MetadataValue> MetadataContentObjs { get => JsonColumn.Read<List<MetadataValue>>(MetadataContent); set => MetadataContent = JsonColumn.Write(value); }
    }
}
