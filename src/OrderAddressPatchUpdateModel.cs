/*
 * Carries a partial address update for PatchUpdateAsync, where a null or blank member means the
 * stored value is kept.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace GALREVAN.OrderService.Business
{
    public class OrderAddressPatchUpdateModel
    {
        /// <summary>
        /// Nullable so that absence can be detected: a null OrderId is rejected, and a null
        /// OrderAddressId means insert.
        /// </summary>
        public virtual Guid? OrderId { get; set; }
        public virtual Guid? OrderAddressId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// StringLength limits apply under DataAnnotations validation, so a 51-character FirstName
        /// fails. Name, Organization, TaxNo and Street have no limit.
        /// </summary>
        [StringLength(50)]
        public string FirstName { get; set; }
        [StringLength(50)]
        public string LastName { get; set; }
        [StringLength(200)]
        public string Line1 { get; set; }
        [StringLength(200)]
        public string Line2 { get; set; }
        [StringLength(100)]
        public string Email { get; set; }
        public string Organization { get; set; }
        public string TaxNo { get; set; }

        public Guid? CountryId { get; set; }
        [StringLength(5)]
        public string CountryCode { get; set; }
        [StringLength(100)]
        public string CountryName { get; set; }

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

        public string Street { get; set; }
    }
}
