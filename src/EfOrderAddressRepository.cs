/*
 * Reads and writes order addresses through the Entity Framework context, and every query and write
 * is scoped to one application id. Reads are no-tracking queries. Both save paths look up an
 * existing row with FindAsync, then either copy fields onto it and call Update, or stamp tracking
 * data on a new entity and call Add. Each batch method stages all of its items first and commits
 * them with a single SaveChangesAsync at the end.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.OrderService.DB;
using GALREVAN.OrderService.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace GALREVAN.OrderService.Business;

public class EfOrderAddressRepository : IOrderAddressRepository
{
    #region "Constructors"
    private const string CachePrefix = "BaseOrderAddress-";

    private readonly OrderServiceDbContext _dataContext;
    private readonly ICacheService _cacheService;
    public EfOrderAddressRepository(
            OrderServiceDbContext dataContext,
            ICacheService cacheService
            )
    {
        this._dataContext = dataContext;
        this._cacheService = cacheService;
    }
    #endregion

    #region "Public functions"
    /// <summary>
    /// Get OrderAddresss With Filter
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="queryModel">Filter model</param>
    /// <returns></returns>
    public virtual async Task<Pagination<BaseOrderAddressEntity>> GetAllAsync(Guid applicationId, OrderAddressQueryModel queryModel)
    {
        #region Query parameters
        // Missing paging values are written back onto the caller's model, so a model with both
        // values null ends up with PageSize 20 and CurrentPage 1.
        queryModel.PageSize = queryModel.PageSize ?? 20;
        queryModel.CurrentPage = queryModel.CurrentPage ?? 1;
        #endregion

        var query = _dataContext.BaseOrderAddresses.Where(x => x.ApplicationId == applicationId);

        string sort = string.Empty;
        // An empty sort, or exactly "-LastModifiedOnDate" (ordinal, case-sensitive), orders by
        // OrderId and passes an empty sort string. Any other value is formatted by QueryUtils and
        // handed to GetPagedAsync.
        if (string.IsNullOrWhiteSpace(queryModel.Sort) || (queryModel.Sort.Equals("-LastModifiedOnDate")))
        {
            query = query.OrderBy(x => x.OrderId);
        }
        else
        {
            sort = Framework.Business.QueryUtils.FormatSortInput(queryModel.Sort);
        }

        return await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sort);
    }

    /// <summary>
    /// An order with no addresses gives an empty list, not null.
    /// </summary>
    public virtual async Task<IEnumerable<BaseOrderAddressEntity>> GetByOrderAsync(Guid applicationId, Guid orderId)
    {
        return await _dataContext.BaseOrderAddresses.AsNoTracking().Where(x => x.ApplicationId == applicationId && x.OrderId == orderId).ToListAsync();
    }

    /// <summary>
    /// The application id must match as well, so an id from another application returns null. The
    /// entity comes back untracked, which is why the save paths call Update explicitly.
    /// </summary>
    public virtual async Task<BaseOrderAddressEntity> FindAsync(Guid applicationId, Guid id)
    {
        return await _dataContext.BaseOrderAddresses.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.OrderAddressId == id);
    }

    public virtual async Task<BaseOrderAddressEntity> FindByOrderAsync(Guid applicationId, Guid id, Guid orderId)
    {
        return await _dataContext.BaseOrderAddresses.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.OrderAddressId == id && x.OrderId == orderId);
    }

    /// <summary>
    /// Save object
    /// </summary>
    /// <param name="address"></param>
    /// <param name="actorId"></param>
    /// <returns></returns>
    public virtual Task<IEnumerable<BaseOrderAddressEntity>> SaveAsync(Guid applicationId, BaseOrderAddressEntity address, Guid actorId)
    {
        return SaveAsync(applicationId, new[] { address }, actorId);
    }

    /// <summary>
    /// Upserts each address; nothing reaches the database until the loop has finished.
    /// </summary>
    public virtual async Task<IEnumerable<BaseOrderAddressEntity>> SaveAsync(Guid applicationId, IEnumerable<BaseOrderAddressEntity> addresses, Guid actorId)
    {
        var updated = new List<BaseOrderAddressEntity>();

        foreach (var address in addresses)
        {
            BaseOrderAddressEntity o = null;

            // Throwing here aborts the batch before SaveChangesAsync, so earlier items are staged
            // in the context but not committed by this call.
            if (address.OrderId == Guid.Empty)
            {
                throw new ArgumentException("OrderIdMissing");
            }

            // A non-empty id that is not found in this application leaves o null, so the address
            // is inserted under the caller's id. An empty id gets a new Guid and is always
            // inserted.
            if (address.OrderAddressId != Guid.Empty)
            {
                o = await FindAsync(applicationId, address.OrderAddressId);
            }
            else
            {
                address.OrderAddressId = Guid.NewGuid();
            }

            if (o != null)
            {
                // Every field is copied even when null or empty, so this path replaces the stored
                // values outright. The stored row's ApplicationId and creation tracking stay
                // untouched.
                o.OrderId = address.OrderId;
                o.Name = address.Name;
                o.FirstName = address.FirstName;
                o.LastName = address.LastName;
                o.Line1 = address.Line1;
                o.Line2 = address.Line2;
                o.DaytimePhoneNumber = address.DaytimePhoneNumber;
                o.EveningPhoneNumber = address.EveningPhoneNumber;
                o.Email = address.Email;
                o.FaxNumber = address.FaxNumber;
                o.Organization = address.Organization;
                o.TaxNo = address.TaxNo;
                o.CountryId = address.CountryId;
                o.CountryCode = address.CountryCode;
                o.CountryName = address.CountryName;
                o.StateId = address.StateId;
                o.Province = address.Province;
                o.ProvinceName = address.ProvinceName;
                o.District = address.District;
                o.DistrictName = address.DistrictName;
                o.Ward = address.Ward;
                o.WardName = address.WardName;
                o.Street = address.Street;
                o.IsSync = address.IsSync;
                o.MetadataContentObjs = address.MetadataContentObjs;
                o.MetadataObjs = address.MetadataObjs;

                o.UpdateTracking(actorId);

                // The refreshed stored entity, not the caller's object, goes into the result.
                _dataContext.BaseOrderAddresses.Update(o);

                updated.Add(o);
            }
            else
            {
                // The caller's own object is stored and returned. Its ApplicationId is overwritten
                // with the argument, and both tracking stamps use the same actor.
                o = address;
                o.ApplicationId = applicationId;
                o.CreateTracking(actorId);
                o.UpdateTracking(actorId);

                _dataContext.BaseOrderAddresses.Add(o);
                updated.Add(address);
            }
        }

        await _dataContext.SaveChangesAsync();

        return updated;
    }

    public virtual async Task<IEnumerable<BaseOrderAddressEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderAddressPatchUpdateModel> addresses, Guid actorId)
    {
        var updated = new List<BaseOrderAddressEntity>();

        foreach (var address in addresses)
        {
            bool isNew = false;

            BaseOrderAddressEntity o = null;

            // Both null and empty OrderId are rejected, and as in SaveAsync, earlier items stay
            // uncommitted.
            if (address.OrderId == null || address.OrderId == Guid.Empty)
            {
                throw new ArgumentException("OrderIdMissing");
            }

            if (address.OrderAddressId != null && address.OrderAddressId.Value != Guid.Empty)
            {
                o = await FindAsync(applicationId, address.OrderAddressId.Value);
            }
            else
            {
                // The id is set on the patch model before the AutoMap call below, so the new
                // entity is mapped from a model that already carries it.
                address.OrderAddressId = Guid.NewGuid();
                isNew = true;
            }

            // This is reached for an empty id and also for an id not found in this application;
            // the second case is inserted rather than reported as missing.
            if (o == null)
            {
                isNew = true;
                o = address.AutoMap<OrderAddressPatchUpdateModel, BaseOrderAddressEntity>();
            }

            if (address.OrderId != null && address.OrderId.Value != Guid.Empty)
            {
                o.OrderId = address.OrderId.Value;
            }

            // Blank strings and null or empty Guids are skipped, so a patch can never clear a
            // field: with Line2 = "  " the stored Line2 stays as it was. Phone, fax, sync and
            // metadata fields are not on the patch model and never change here.
            if (!string.IsNullOrWhiteSpace(address.Name))
            {
                o.Name = address.Name;
            }

            if (!string.IsNullOrWhiteSpace(address.FirstName))
            {
                o.FirstName = address.FirstName;
            }

            if (!string.IsNullOrWhiteSpace(address.LastName))
            {
                o.LastName = address.LastName;
            }

            if (!string.IsNullOrWhiteSpace(address.Line1))
            {
                o.Line1 = address.Line1;
            }

            if (!string.IsNullOrWhiteSpace(address.Line2))
            {
                o.Line2 = address.Line2;
            }

            if (!string.IsNullOrWhiteSpace(address.Email))
            {
                o.Email = address.Email;
            }

            if (!string.IsNullOrWhiteSpace(address.Organization))
            {
                o.Organization = address.Organization;
            }

            if (!string.IsNullOrWhiteSpace(address.TaxNo))
            {
                o.TaxNo = address.TaxNo;
            }

            if (address.CountryId != null && address.CountryId.Value != Guid.Empty)
            {
                o.CountryId = address.CountryId.Value;
            }

            if (!string.IsNullOrWhiteSpace(address.CountryCode))
            {
                o.CountryCode = address.CountryCode;
            }

            if (!string.IsNullOrWhiteSpace(address.CountryName))
            {
                o.CountryName = address.CountryName;
            }

            if (address.StateId != null && address.StateId.Value != Guid.Empty)
            {
                o.StateId = address.StateId.Value;
            }

            if (!string.IsNullOrWhiteSpace(address.Province))
            {
                o.Province = address.Province;
            }

            if (!string.IsNullOrWhiteSpace(address.ProvinceName))
            {
                o.ProvinceName = address.ProvinceName;
            }

            if (!string.IsNullOrWhiteSpace(address.District))
            {
                o.District = address.District;
            }

            if (!string.IsNullOrWhiteSpace(address.DistrictName))
            {
                o.DistrictName = address.DistrictName;
            }

            if (!string.IsNullOrWhiteSpace(address.Ward))
            {
                o.Ward = address.Ward;
            }

            if (!string.IsNullOrWhiteSpace(address.WardName))
            {
                o.WardName = address.WardName;
            }

            if (!string.IsNullOrWhiteSpace(address.Street))
            {
                o.Street = address.Street;
            }

            // The row is forced into the caller's application, including entities built by
            // AutoMap.
            o.ApplicationId = applicationId;

            // New entities get create and update stamps and are added. Existing ones, loaded
            // untracked, get only an update stamp before Update attaches them.
            if (isNew)
            {
                o.CreateTracking(actorId);
                o.UpdateTracking(actorId);
                _dataContext.BaseOrderAddresses.Add(o);
            }
            else
            {
                o.UpdateTracking(actorId);
                _dataContext.BaseOrderAddresses.Update(o);
            }

            updated.Add(o);
        }

        await _dataContext.SaveChangesAsync();

        return updated;
    }

    /// <summary>
    /// Rows are loaded first so they can be returned. Unknown ids, or ids from another application,
    /// are skipped silently, and an empty id list yields an empty result.
    /// </summary>
    public virtual async Task<IEnumerable<BaseOrderAddressEntity>> DeleteAsync(Guid applicationId, IEnumerable<Guid> ids, Guid actorId)
    {
        var res = await _dataContext.BaseOrderAddresses.Where(x => x.ApplicationId == applicationId && ids.Contains(x.OrderAddressId)).ToListAsync();
        _dataContext.BaseOrderAddresses.RemoveRange(res);
        await _dataContext.SaveChangesAsync();

        return res;
    }
    #endregion
}
