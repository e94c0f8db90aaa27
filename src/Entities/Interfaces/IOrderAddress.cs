using GALREVAN.Framework.Entities.Metadata;

namespace GALREVAN.OrderService.Entities.Interfaces
{
    /// <summary>
    /// An address of an order.
    /// </summary>
    public interface IOrderAddress
    {
        Guid ApplicationId { get; set; }
        Guid OrderId { get; set; }
        Guid OrderAddressId { get; set; }
        string Name { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string Line1 { get; set; }
        string Line2 { get; set; }
        string DaytimePhoneNumber { get; set; }
        string EveningPhoneNumber { get; set; }
        string Email { get; set; }
        string FaxNumber { get; set; }
        string Organization { get; set; }
        string TaxNo { get; set; }
        Guid? CountryId { get; set; }
        string CountryCode { get; set; }
        string CountryName { get; set; }
        Guid? StateId { get; set; }
        string Province { get; set; }
        string ProvinceName { get; set; }
        string District { get; set; }
        string DistrictName { get; set; }
        string Ward { get; set; }
        string WardName { get; set; }
        string Street { get; set; }
        string MetaContentType { get; set; }
        List<MetadataValue> MetadataContentObjs { get; set; }
        bool? IsSync { get; set; }
    }
}
