/*
 * Describes one address attached to an order, keyed by OrderId and OrderAddressId and exposed
 * through the IOrderAddress interface. StringLength attributes cap the text fields for
 * data-annotation validation, while Name has no cap. Location is stored both as identifiers or
 * codes (CountryId, CountryCode, StateId, Province, District, Ward) and as display names
 * (CountryName, ProvinceName, DistrictName, WardName), and nothing here keeps the two forms in
 * agreement.
 */
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities;
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.OrderService.Business
{
    public class OrderAddress : BaseApplicationEntity, GALREVAN.OrderService.Entities.Interfaces.IOrderAddress
    {
        public virtual Guid OrderId { get; set; }
        public virtual Guid OrderAddressId { get; set; }

        public string Name { get; set; }

        [StringLength(50)]
        public string FirstName { get; set; }
        [StringLength(50)]
        public string LastName { get; set; }
        [StringLength(200)]
        public string Line1 { get; set; }
        [StringLength(200)]
        public string Line2 { get; set; }

        [StringLength(30)]
        public string DaytimePhoneNumber { get; set; }
        [StringLength(30)]
        public string EveningPhoneNumber { get; set; }
        [StringLength(100)]
        public string Email { get; set; }
        [StringLength(30)]
        public string FaxNumber { get; set; }

        [StringLength(100)]
        public string Organization { get; set; }
        [StringLength(50)]
        public string TaxNo { get; set; }

        /// <summary>
        /// Country is held as an optional Guid, a code of at most five characters and a name, and
        /// any of these may be left unset.
        /// </summary>
        public Guid? CountryId { get; set; }
        [StringLength(5)]
        public string CountryCode { get; set; }
        [StringLength(100)]
        public string CountryName { get; set; }

        /// <summary>
        /// StateId is a Guid, while Province, District and Ward are strings capped at 50
        /// characters, each paired with a display-name field.
        /// </summary>
        public Guid? StateId { get; set; }
        [StringLength(50)]
        public string Province { get; set; }
        [StringLength(50)]
        public string ProvinceName { get; set; }
        [StringLength(50)]
        public string District { get; set; }
        [StringLength(100)]
        public string DistrictName { get; set; }
        [StringLength(50)]
        public string Ward { get; set; }
        [StringLength(100)]
        public string WardName { get; set; }
        [StringLength(200)]
        public string Street { get; set; }

        /// <summary>
        /// The metadata list has no initializer, so it stays null until assigned.
        /// </summary>
        public string MetaContentType { get; set; }
        public List<MetadataValue> MetadataContentObjs { get; set; }

        /// <summary>
        /// The flag is nullable, so null is a distinct state from false.
        /// </summary>
        public bool? IsSync { get; set; }
    }
}
