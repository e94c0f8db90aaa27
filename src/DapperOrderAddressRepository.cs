/*
 * Reads and writes order addresses, always scoped by an application id, through one EF Core
 * context used in two ways. The lookups by id or order and SaveAsync run hand-written SQL with
 * Dapper on the context's own connection. GetAllAsync, PatchUpdateAsync and DeleteAsync go through
 * the context's BaseOrderAddresses set instead. SaveAsync and PatchUpdateAsync call FindAsync per
 * input to decide between insert and update, so an id that exists under another application is
 * treated as new. SaveAsync writes each row at once, while PatchUpdateAsync and DeleteAsync only
 * stage changes until their single SaveChangesAsync call.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Dapper;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Entities;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.DB;
using GALREVAN.Framework.Business;

namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Repository whose methods each take the application id and filter or stamp rows with it, so
    /// callers never see or touch another application's addresses by id alone.
    /// </summary>
    public class DapperOrderAddressRepository : IOrderAddressRepository
    {
        private const string CachePrefix = "BaseOrderAddress-";

        /// <summary>
        /// Both data paths share this context: Dapper borrows its connection, and the EF methods
        /// use its change tracker, so the repository lives as long as the context it is given.
        /// </summary>
        private readonly OrderServiceDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public DapperOrderAddressRepository(OrderServiceDbContext dataContext, ICacheService cacheService)
        {
            this._dataContext = dataContext;
            this._cacheService = cacheService;
        }

        /// <summary>
        /// Returns one page of the application's addresses. Missing paging values are written back
        /// into the caller's queryModel as 20 rows and page 1, so the model is changed by the call.
        /// </summary>
        public virtual async Task<Pagination<BaseOrderAddressEntity>> GetAllAsync(Guid applicationId, OrderAddressQueryModel queryModel)
        {
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20;
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;
            var res = _dataContext.BaseOrderAddresses.Where(x => x.ApplicationId == applicationId);

            var sortOptions = "";
            // A blank sort or exactly "-LastModifiedOnDate" (ordinal, case-sensitive) orders by
            // OrderId ascending and passes an empty sort string. Any other text, including
            // "-lastmodifiedondate", goes through QueryUtils.FormatSortInput and is handed to
            // GetPagedAsync without the OrderId ordering.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                res = res.OrderBy(x => x.OrderId);
            }
            else
            {
                sortOptions = QueryUtils.FormatSortInput(queryModel.Sort);
            }

            // The .Value reads cannot throw here because the two assignments at the top filled
            // both values. Example: PageSize null and CurrentPage null gives page 1 of 20 rows.
            return await res.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sortOptions);
        }

        /// <summary>
        /// Returns every address of one order within the application, as an empty sequence when
        /// none match.
        /// </summary>
        public virtual async Task<IEnumerable<BaseOrderAddressEntity>> GetByOrderAsync(Guid applicationId, Guid orderId)
        {
            // The connection belongs to the context; it is opened if needed but not closed or
            // disposed here, so later EF calls on the same context reuse it.
            DbConnection connection = _dataContext.Database.GetDbConnection();
            string sql = " SELECT * FROM BaseOrderAddresses WHERE ApplicationId=@applicationId AND OrderId=@orderId; ";
            connection.OpenConnectionIfNeeded();
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "@applicationId", applicationId },
                { "@orderId", orderId }
            };
            // QueryMultipleAsync is used for a single SELECT, so only the first result set is read
            // below.
            var res = await connection.QueryMultipleAsync(sql, parameters, commandType: CommandType.Text);
            return await res.ReadAsync<BaseOrderAddressEntity>();
        }

        /// <summary>
        /// Returns the address only when both the application id and the address id match,
        /// otherwise null. The entity comes from Dapper, so the context does not track it.
        /// </summary>
        public virtual async Task<BaseOrderAddressEntity> FindAsync(Guid applicationId, Guid id)
        {
            DbConnection connection = _dataContext.Database.GetDbConnection();
            string sql = " SELECT * FROM BaseOrderAddresses WHERE ApplicationId=@applicationId AND OrderAddressId=@id; ";
            connection.OpenConnectionIfNeeded();
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "@applicationId", applicationId },
                { "@id", id }
            };
            var res = await connection.QueryMultipleAsync(sql, parameters, commandType: CommandType.Text);
            return await res.ReadFirstOrDefaultAsync<BaseOrderAddressEntity>();
        }

        /// <summary>
        /// Like FindAsync but the address must also belong to the given order; a matching id under
        /// a different order gives null.
        /// </summary>
        public virtual async Task<BaseOrderAddressEntity> FindByOrderAsync(Guid applicationId, Guid id, Guid orderId)
        {
            DbConnection connection = _dataContext.Database.GetDbConnection();
            string sql = " SELECT * FROM BaseOrderAddresses WHERE ApplicationId=@applicationId AND OrderAddressId=@id AND OrderId=@orderId; ";
            connection.OpenConnectionIfNeeded();
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "@applicationId", applicationId },
                { "@id", id },
                { "@orderId", orderId }
            };
            var res = await connection.QueryMultipleAsync(sql, parameters, commandType: CommandType.Text);
            return await res.ReadFirstOrDefaultAsync<BaseOrderAddressEntity>();
        }

        /// <summary>
        /// Wraps one address in a one-element array, so the result holds that address or is empty
        /// when nothing was written.
        /// </summary>
        public virtual Task<IEnumerable<BaseOrderAddressEntity>> SaveAsync(Guid applicationId, BaseOrderAddressEntity address, Guid actorId)
        {
            return SaveAsync(applicationId, new BaseOrderAddressEntity[] { address }, actorId);
        }

        /// <summary>
        /// Upserts each address with its own SQL statement and no shared transaction. Rows already
        /// written stay written if a later address throws, for example when the third address has
        /// no OrderId after the first two are stored.
        /// </summary>
        public virtual async Task<IEnumerable<BaseOrderAddressEntity>> SaveAsync(Guid applicationId, IEnumerable<BaseOrderAddressEntity> addresses, Guid actorId)
        {
            List<BaseOrderAddressEntity> updated = new List<BaseOrderAddressEntity>();
            DbConnection connection = _dataContext.Database.GetDbConnection();
            connection.OpenConnectionIfNeeded();
            string sql = string.Empty;
            var parameters = new Dictionary<string, object>();

            foreach (var address in addresses)
            {
                BaseOrderAddressEntity exist = null;

                // Checked per address inside the loop, so this can fire after earlier addresses
                // were already written.
                if (address.OrderId == Guid.Empty)
                {
                    throw new ArgumentException("OrderIdMissing");
                }

                // A known id is looked up within this application. If nothing is found, exist
                // stays null and the address is inserted under the caller's id. An empty id gets a
                // fresh Guid written onto the caller's object, so the caller sees the generated
                // key.
                if (address.OrderAddressId != Guid.Empty)
                {
                    exist = await this.FindAsync(applicationId, address.OrderAddressId);
                }
                else
                {
                    address.OrderAddressId = Guid.NewGuid();
                }

                // Built anew per address with the fields both statements share. Each branch below
                // adds the key and, for inserts, the creation fields, so the dictionary must be
                // complete before ExecuteAsync.
                parameters = new Dictionary<string, object>
                {
                    {"@applicationId", applicationId},
                    {"@orderId", address.OrderId},
                    {"@name", address.Name},
                    {"@firstName", address.FirstName},
                    {"@lastName", address.LastName},
                    {"@line1", address.Line1},
                    {"@line2", address.Line2},
                    {"@daytimePhoneNumber", address.DaytimePhoneNumber},
                    {"@eveningPhoneNumber", address.EveningPhoneNumber},
                    {"@email", address.Email},
                    {"@faxNumber", address.FaxNumber},
                    {"@organization", address.Organization},
                    {"@taxNo", address.TaxNo},
                    {"@countryId", address.CountryId},
                    {"@countryCode", address.CountryCode},
                    {"@countryName", address.CountryName},
                    {"@stateId", address.StateId},
                    {"@province", address.Province},
                    {"@provinceName", address.ProvinceName},
                    {"@district", address.District},
                    {"@districtName", address.DistrictName},
                    {"@ward", address.Ward},
                    {"@wardName", address.WardName},
                    {"@street", address.Street},
                    {"@isSync", address.IsSync},
                    {"@metadataContent", address.MetadataContent},
                    {"@metadata", address.Metadata},
                    {"@lastModifiedOnDate", DateTime.UtcNow},
                    {"@lastModifiedByUserId", actorId}
                };

                // Update branch: the row was found under this application, so filtering by
                // OrderAddressId alone still stays within it.
                if (exist != null)
                {
                    parameters.Add("@orderAddressId", exist.OrderAddressId);

                    sql = " UPDATE BaseOrderAddresses SET ";
                    sql += "ApplicationId=@applicationId,";
                    sql += "OrderId=@orderId,";
                    sql += "Name=@name,";
                    sql += "FirstName=@firstName,";
                    sql += "LastName=@lastName,";
                    sql += "Line1=@line1,";
                    sql += "Line2=@line2,";
                    sql += "DaytimePhoneNumber=@daytimePhoneNumber,";
                    sql += "EveningPhoneNumber=@eveningPhoneNumber,";
                    sql += "Email=@email,";
                    sql += "FaxNumber=@faxNumber,";
                    sql += "Organization=@organization,";
                    sql += "TaxNo=@taxNo,";
                    sql += "CountryId=@countryId,";
                    sql += "CountryCode=@countryCode,";
                    sql += "CountryName=@countryName,";
                    sql += "StateId=@stateId,";
                    sql += "Province=@province,";
                    sql += "ProvinceName=@provinceName,";
                    sql += "District=@district,";
                    sql += "DistrictName=@districtName,";
                    sql += "Ward=@ward,";
                    sql += "WardName=@wardName,";
                    sql += "Street=@street,";
                    sql += "IsSync=@isSync,";
                    sql += "MetadataContent=@metadataContent,";
                    sql += "Metadata=@metadata,";
                    sql += "LastModifiedOnDate=@lastModifiedOnDate,";
                    sql += "LastModifiedByUserId=@lastModifiedByUserId";
                    sql += " WHERE OrderAddressId=@orderAddressId ";

                    // Copies the input onto the loaded entity so the returned object matches what
                    // was written, while creation values keep what was loaded. The SQL writes the
                    // Metadata and MetadataContent string forms from the input, while the entity
                    // receives the object forms.
                    exist.OrderId = address.OrderId;
                    exist.Name = address.Name;
                    exist.FirstName = address.FirstName;
                    exist.LastName = address.LastName;
                    exist.Line1 = address.Line1;
                    exist.Line2 = address.Line2;
                    exist.DaytimePhoneNumber = address.DaytimePhoneNumber;
                    exist.EveningPhoneNumber = address.EveningPhoneNumber;
                    exist.Email = address.Email;
                    exist.FaxNumber = address.FaxNumber;
                    exist.Organization = address.Organization;
                    exist.TaxNo = address.TaxNo;
                    exist.CountryId = address.CountryId;
                    exist.CountryCode = address.CountryCode;
                    exist.CountryName = address.CountryName;
                    exist.StateId = address.StateId;
                    exist.Province = address.Province;
                    exist.ProvinceName = address.ProvinceName;
                    exist.District = address.District;
                    exist.DistrictName = address.DistrictName;
                    exist.Ward = address.Ward;
                    exist.WardName = address.WardName;
                    exist.Street = address.Street;
                    exist.IsSync = address.IsSync;
                    exist.MetadataContentObjs = address.MetadataContentObjs;
                    exist.MetadataObjs = address.MetadataObjs;
                    exist.UpdateTracking(actorId);
                }
                else
                {
                    // Insert branch: the caller's own object becomes the returned entity, gaining
                    // this ApplicationId and the tracking values.
                    parameters.Add("@createdOnDate", DateTime.UtcNow);
                    parameters.Add("@createdByUserId", actorId);
                    parameters.Add("@orderAddressId", address.OrderAddressId);

                    exist = address;
                    exist.ApplicationId = applicationId;
                    exist.CreateTracking(actorId);
                    exist.UpdateTracking(actorId);

                    sql = " INSERT INTO BaseOrderAddresses (ApplicationId, OrderAddressId, OrderId, Name, FirstName, LastName, Line1, Line2, DaytimePhoneNumber, EveningPhoneNumber, Email, FaxNumber, Organization, TaxNo, CountryId, CountryCode, CountryName, StateId, Province, ProvinceName, District, DistrictName, Ward, WardName, Street, IsSync, MetadataContent, Metadata, LastModifiedOnDate, LastModifiedByUserId, CreatedOnDate, CreatedByUserId) VALUES(@applicationId, @orderAddressId, @orderId, @name, @firstName, @lastName, @line1, @line2, @daytimePhoneNumber, @eveningPhoneNumber, @email, @faxNumber, @organization, @taxNo, @countryId, @countryCode, @countryName, @stateId, @province, @provinceName, @district, @districtName, @ward, @wardName, @street, @isSync, @metadataContent, @metadata, @lastModifiedOnDate, @lastModifiedByUserId, @createdOnDate, @createdByUserId)";
                }

                // ExecuteAsync returns the affected row count; only a count of exactly 1 adds the
                // entity. An UPDATE whose row was deleted after the lookup affects 0 rows and is
                // left out of the result without an error.
                if (await connection.ExecuteAsync(sql, parameters, commandType: CommandType.Text) == 1)
                {
                    updated.Add(exist);
                }

                exist = null;
            }

            return updated;
        }

        /// <summary>
        /// Applies partial changes and stages them on the context, saving all of them with one
        /// SaveChangesAsync at the end. If an input throws midway, nothing is saved, but entities
        /// staged before it remain tracked by the context.
        /// </summary>
        public virtual async Task<IEnumerable<BaseOrderAddressEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderAddressPatchUpdateModel> addresses, Guid actorId)
        {
            List<BaseOrderAddressEntity> updated = new List<BaseOrderAddressEntity>();

            foreach (var address in addresses)
            {
                bool isNew = false;
                BaseOrderAddressEntity exist = null;

                if (!address.OrderId.HasValue || address.OrderId == Guid.Empty)
                {
                    throw new ArgumentException("OrderIdMissing");
                }

                // Same id handling as SaveAsync: a known id is looked up within the application,
                // an empty or missing id is replaced by a new Guid on the patch model.
                if (address.OrderAddressId.HasValue && address.OrderAddressId.Value != Guid.Empty)
                {
                    exist = await FindAsync(applicationId, address.OrderAddressId.Value);
                    isNew = false;
                }
                else
                {
                    address.OrderAddressId = Guid.NewGuid();
                    isNew = true;
                }

                // Covers both a missing id and an id not found under this application. The new
                // entity is built from the patch model by AutoMap, after the new id was set on
                // that model.
                if (exist == null)
                {
                    isNew = true;
                    exist = address.AutoMap<OrderAddressPatchUpdateModel, BaseOrderAddressEntity>();
                }

                if (address.OrderId.HasValue && address.OrderId.Value != Guid.Empty) exist.OrderId = address.OrderId.Value;

                // Blank or whitespace strings and empty Guids mean "leave unchanged", so none of
                // these fields can be cleared through this method. For example, Line2 = "" keeps
                // the stored Line2. Phone numbers, fax, IsSync and metadata are not patched here.
                if (!string.IsNullOrWhiteSpace(address.Name)) exist.Name = address.Name;
                if (!string.IsNullOrWhiteSpace(address.FirstName)) exist.FirstName = address.FirstName;
                if (!string.IsNullOrWhiteSpace(address.LastName)) exist.LastName = address.LastName;
                if (!string.IsNullOrWhiteSpace(address.Line1)) exist.Line1 = address.Line1;
                if (!string.IsNullOrWhiteSpace(address.Line2)) exist.Line2 = address.Line2;
                if (!string.IsNullOrWhiteSpace(address.Email)) exist.Email = address.Email;
                if (!string.IsNullOrWhiteSpace(address.Organization)) exist.Organization = address.Organization;
                if (!string.IsNullOrWhiteSpace(address.TaxNo)) exist.TaxNo = address.TaxNo;
                if (address.CountryId.HasValue && address.CountryId.Value != Guid.Empty) exist.CountryId = address.CountryId.Value;
                if (!string.IsNullOrWhiteSpace(address.CountryCode)) exist.CountryCode = address.CountryCode;
                if (!string.IsNullOrWhiteSpace(address.CountryName)) exist.CountryName = address.CountryName;
                if (address.StateId.HasValue && address.StateId.Value != Guid.Empty) exist.StateId = address.StateId.Value;
                if (!string.IsNullOrWhiteSpace(address.Province)) exist.Province = address.Province;
                if (!string.IsNullOrWhiteSpace(address.ProvinceName)) exist.ProvinceName = address.ProvinceName;
                if (!string.IsNullOrWhiteSpace(address.District)) exist.District = address.District;
                if (!string.IsNullOrWhiteSpace(address.DistrictName)) exist.DistrictName = address.DistrictName;
                if (!string.IsNullOrWhiteSpace(address.Ward)) exist.Ward = address.Ward;
                if (!string.IsNullOrWhiteSpace(address.WardName)) exist.WardName = address.WardName;
                if (!string.IsNullOrWhiteSpace(address.Street)) exist.Street = address.Street;

                // Forced after mapping so an entity built by AutoMap still lands under the calling
                // application.
                exist.ApplicationId = applicationId;

                if (isNew)
                {
                    exist.CreateTracking(actorId);
                    exist.UpdateTracking(actorId);
                    // Add marks the entity for insert on the next save.
                    _dataContext.BaseOrderAddresses.Add(exist);
                }
                else
                {
                    exist.UpdateTracking(actorId);
                    // The entity was loaded by Dapper and is untracked, so Update attaches it and
                    // marks it modified, making the save write all of its columns, not only the
                    // patched ones.
                    _dataContext.BaseOrderAddresses.Update(exist);
                }

                updated.Add(exist);
            }

            // Nothing reaches the database before this point. A failure here, such as a duplicate
            // key on insert, means none of the batch is returned as saved.
            await _dataContext.SaveChangesAsync();

            return updated;
        }

        /// <summary>
        /// Deletes only the listed ids that exist under this application; unknown ids or ids of
        /// other applications are ignored. Returns the removed entities, which is empty for an
        /// empty id list.
        /// </summary>
        public virtual async Task<IEnumerable<BaseOrderAddressEntity>> DeleteAsync(Guid applicationId, IEnumerable<Guid> ids, Guid actorId)
        {
            // The rows are loaded first so RemoveRange can mark them for deletion and the method
            // can return them.
            var res = await _dataContext.BaseOrderAddresses.Where(x => x.ApplicationId == applicationId && ids.Contains(x.OrderAddressId)).ToListAsync();
            _dataContext.BaseOrderAddresses.RemoveRange(res);
            await _dataContext.SaveChangesAsync();

            return res;
        }
    }
}
