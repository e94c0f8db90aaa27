using System.Text.Json;

namespace GALREVAN.OrderService.Entities
{
    /// <summary>
    /// Reads and writes the JSON text columns (Metadata, MetadataContent, LabelsJson) behind the
    /// ...Obj/...Objs views of the entities. A null or empty column reads as null.
    /// </summary>
    internal static class JsonColumn
    {
        public static T Read<T>(string json) where T : class
        {
            return string.IsNullOrWhiteSpace(json) ? null : JsonSerializer.Deserialize<T>(json);
        }

        public static string Write<T>(T value) where T : class
        {
            return value == null ? null : JsonSerializer.Serialize(value);
        }
    }
}
