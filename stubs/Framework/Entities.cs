// Stand-in for the maker's shared framework (GALREVAN.Framework), written for this project:
// the entity bases with tracking, metadata values and labels.

namespace GALREVAN.Framework.Entities
{
    /// <summary>
    /// An entity that belongs to an application, with creation and update tracking.
    /// </summary>
    public abstract class BaseApplicationEntity
    {
        public Guid ApplicationId { get; set; }
        public Guid? CreatedByUserId { get; set; }
        public DateTime? CreatedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime? LastModifiedOnDate { get; set; }

        public void CreateTracking(Guid actorId)
        {
            CreatedByUserId = actorId;
            CreatedOnDate = DateTime.UtcNow;
        }

        public void UpdateTracking(Guid actorId)
        {
            LastModifiedByUserId = actorId;
            LastModifiedOnDate = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// An application entity; the base of the order model.
    /// </summary>
    public abstract class BaseEntity : BaseApplicationEntity
    {
    }
}

namespace GALREVAN.Framework.Entities.Enums
{
    /// <summary>
    /// A generic record status, stored as a number.
    /// </summary>
    public enum StatusEnum
    {
    }
}

namespace GALREVAN.Framework.Entities.Metadata
{
    /// <summary>
    /// One metadata field: its name and its value as text.
    /// </summary>
    public class MetadataValue
    {
        public string FieldName { get; set; }
        public string FieldValues { get; set; }
    }

    /// <summary>
    /// A label attached to an order.
    /// </summary>
    public class LabelsObj
    {
    }

    /// <summary>
    /// An object that carries content metadata.
    /// </summary>
    public interface IMetadataContentObjs
    {
        List<MetadataValue> MetadataContentObjs { get; set; }
    }
}

namespace GALREVAN.Framework.Entities.Metadata.Extensions
{
    public static class MetadataExtensions
    {
        /// <summary>
        /// The value of the named content metadata field, or null when it is absent.
        /// </summary>
        public static string GetMetadataValue(this IMetadataContentObjs obj, string fieldName)
        {
            return obj?.MetadataContentObjs?.FirstOrDefault(x => x.FieldName == fieldName)?.FieldValues;
        }
    }
}
