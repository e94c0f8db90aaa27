using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;

namespace GALREVAN.OrderService.Entities
{
    /// <summary>
    /// A row of BaseOrderAddresses: an address of an order.
    /// </summary>
    public class BaseOrderAddressEntity : BaseApplicationEntity
    {
        [Key]
        public Guid OrderAddressId { get; set; }
        public Guid OrderId { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Line1 { get; set; }
        public string Line2 { get; set; }
        public string DaytimePhoneNumber { get; set; }
        public string EveningPhoneNumber { get; set; }
        public string Email { get; set; }
        public string FaxNumber { get; set; }
        public string Organization { get; set; }
        public string TaxNo { get; set; }
        public Guid? CountryId { get; set; }
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
        public Guid? StateId { get; set; }
        public string Province { get; set; }
        public string ProvinceName { get; set; }
        public string District { get; set; }
        public string DistrictName { get; set; }
        public string Ward { get; set; }
        public string WardName { get; set; }
        public string Street { get; set; }
        public string MetadataContent { get; set; }
        public string Metadata { get; set; }
        public bool? IsSync { get; set; }

        [NotMapped]
        public List<MetadataValue> MetadataObjs { get => JsonColumn.Read<List<MetadataValue>>(Metadata); set => Metadata = JsonColumn.Write(value); }

        [NotMapped]
        public List<MetadataValue> MetadataContentObjs { get => JsonColumn.Read<List<MetadataValue>>(MetadataContent); set => MetadataContent = JsonColumn.Write(value); }
    }
}
