/*
 * Stores and queries order payment records in the EF Core context, always scoped to one
 * application id. Reads go through BuildQuery, which starts from raw SQL when metadata filters are
 * present and from a LINQ filter otherwise, then stacks the remaining filters and a default order.
 * The single-item SaveAsync, the order-level SaveAsync and SaveAsyncByOrder all end in the list
 * SaveAsync, which either copies every field onto a stored row or inserts a new one.
 * PatchUpdateAsync copies only the fields the caller filled in. Each write method commits with one
 * SaveChangesAsync call at its end.
 */
using AutoMapper;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Metadata.Common.Extensions;
using GALREVAN.OrderService.DB;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Enums;

namespace GALREVAN.OrderService.Business;

public class EfOrderPaymentRepository : IOrderPaymentRepository
{
	private const string CachePrefix = "BaseOrderPayment-";
	private readonly OrderServiceDbContext _dataContext;
	private readonly ICacheService _cacheService;
	/// <summary>
	/// Reads the mapped table name from the EF model so that the raw SQL in BuildQuery targets the
	/// same table as the LINQ queries.
	/// </summary>
	private string BaseOrderFormPaymentTableName => _dataContext.Model.FindEntityType(typeof(BaseOrderFormPaymentEntity)).GetTableName();
	public EfOrderPaymentRepository(OrderServiceDbContext dataContext, ICacheService cacheService)
	{
		_dataContext = dataContext;
		_cacheService = cacheService;
	}
	#region Query
	/// <summary>
	/// Fills in page size 20 and page 1 on the caller's model when they are missing, so the model
	/// comes back changed. When Sort is empty, the empty string goes to GetPagedAsync and
	/// BuildQuery's newest-first order applies.
	/// </summary>
	public virtual async Task<Pagination<BaseOrderFormPaymentEntity>> GetAllAsync(Guid applicationId, OrderPaymentQueryModel queryModel)
	{
		queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20;
		queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;

		var query = BuildQuery(applicationId, queryModel);
		var sort = string.Empty;
		if (!string.IsNullOrEmpty(queryModel.Sort))
		{
			sort = queryModel.Sort.FormatSortInput();
		}
		return await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sort);
	}
	/// <summary>
	/// Returns every match with no paging, and runs the query with the synchronous ToList.
	/// </summary>
	public virtual async Task<IEnumerable<BaseOrderFormPaymentEntity>> ListAllAsync(Guid applicationId, OrderPaymentQueryModel queryModel)
	{
		var query = BuildQuery(applicationId, queryModel);
		await Task.Delay(0);
		return query.ToList();
	}

	public virtual Task<IEnumerable<BaseOrderFormPaymentEntity>> GetByOrderAsync(Guid applicationId, OrderId orderId)
	{
		return GetByOrderAsync(applicationId, orderId.AsPrimitive());
	}
	/// <summary>
	/// Reads without tracking, so changing the returned entities has no effect on the database
	/// until they are passed back to a save method.
	/// </summary>
	public virtual async Task<IEnumerable<BaseOrderFormPaymentEntity>> GetByOrderAsync(Guid applicationId, Guid orderId)
	{
		return await _dataContext.BaseOrderFormPayments.AsNoTracking().Where(x => x.ApplicationId == applicationId && x.OrderId == orderId).ToListAsync();
	}
	public virtual Task<IEnumerable<BaseOrderFormPaymentEntity>> GetByOrderFormAsync(Guid applicationId, OrderFormId orderFormId)
	{
		return GetByOrderFormAsync(applicationId, orderFormId.AsPrimitive());
	}
	public virtual async Task<IEnumerable<BaseOrderFormPaymentEntity>> GetByOrderFormAsync(Guid applicationId, Guid orderFormId)
	{
		return await _dataContext.BaseOrderFormPayments.AsNoTracking().Where(x => x.ApplicationId == applicationId && x.OrderFormId == orderFormId).ToListAsync();
	}
	/// <summary>
	/// Matches on both application id and payment id, so an id from another application returns
	/// null.
	/// </summary>
	public virtual async Task<BaseOrderFormPaymentEntity> FindAsync(Guid applicationId, Guid id)
	{
		return await _dataContext.BaseOrderFormPayments.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.PaymentId == id);
	}
	#endregion
	#region Create / Save
	public virtual async Task<BaseOrderFormPaymentEntity> SaveAsync(Guid applicationId, BaseOrderFormPaymentEntity orderPayment, Guid actorId)
	{
		var saveData = await SaveAsync(applicationId, new[] { orderPayment }, actorId);
		return saveData.FirstOrDefault();
	}
	/// <summary>
	/// Takes each item down one of two paths. If its id matches a stored row, every field is copied
	/// onto that row and the row is marked for update. Otherwise the item itself is added, keeping
	/// the id the caller gave or a newly generated one. An empty OrderId throws before
	/// SaveChangesAsync, so this call writes nothing from the batch.
	/// </summary>
	public virtual async Task<IEnumerable<BaseOrderFormPaymentEntity>> SaveAsync(Guid applicationId, IEnumerable<BaseOrderFormPaymentEntity> orderPayments, Guid actorId)
	{
		List<BaseOrderFormPaymentEntity> updated = new List<BaseOrderFormPaymentEntity>();
		foreach (var orderPayment in orderPayments)
		{
			BaseOrderFormPaymentEntity curData = null;

			if (orderPayment.OrderId == Guid.Empty)
			{
				throw new ArgumentException("OrderIdMissing");
			}
			if (orderPayment.PaymentId != Guid.Empty)
			{
				curData = await FindAsync(applicationId, orderPayment.PaymentId);
			}
			else
			{
				orderPayment.PaymentId = Guid.NewGuid();
			}

			// The blank SubmittedUserId and SubmittedTime defaults land on the incoming item
			// before the copy below. An update that leaves them blank therefore replaces the
			// stored values with the actor and the current time.
			orderPayment.ApplicationId = applicationId;
			if (string.IsNullOrEmpty(orderPayment.SubmittedUserId))
			{
				orderPayment.SubmittedUserId = actorId.ToString();
			}
			if (orderPayment.SubmittedTime == default(DateTime))
			{
				orderPayment.SubmittedTime = DateTime.UtcNow;
			}
			if (curData != null)
			{
				curData.OrderId = orderPayment.OrderId;
				curData.OrderFormId = orderPayment.OrderFormId;
				curData.Description = orderPayment.Description;
				curData.PaymentDescriptionStatus = orderPayment.PaymentDescriptionStatus;
				curData.BillingAddressId = orderPayment.BillingAddressId;
				curData.PaymentMethodId = orderPayment.PaymentMethodId;
				curData.PaymentMethodName = orderPayment.PaymentMethodName;
				curData.CustomerName = orderPayment.CustomerName;
				curData.ValidationCode = orderPayment.ValidationCode;
				curData.AuthorizationCode = orderPayment.AuthorizationCode;
				curData.TransactionType = orderPayment.TransactionType;
				curData.TransactionId = orderPayment.TransactionId;
				curData.ProviderTransactionId = orderPayment.ProviderTransactionId;
				curData.SubmittedTime = orderPayment.SubmittedTime;
				curData.SubmittedUserId = orderPayment.SubmittedUserId;
				curData.Amount = orderPayment.Amount;
				curData.PaymentType = orderPayment.PaymentType;
				curData.InvoiceNumber = orderPayment.InvoiceNumber;
				curData.StatusEnumObj = orderPayment.StatusEnumObj;
				curData.MetaContentType = orderPayment.MetaContentType;
				// The copy is total: a null or empty value on the incoming item clears the stored
				// field.
				curData.MetadataContentObjs = orderPayment.MetadataContentObjs;
				curData.IsSync = orderPayment.IsSync;
				curData.UpdateTracking(actorId);
				// FindAsync returns an untracked entity, so Update attaches it and marks all its
				// columns as modified.
				_dataContext.BaseOrderFormPayments.Update(curData);
				updated.Add(curData);
			}
			else
			{
				curData = orderPayment;
				curData.CreateTracking(actorId);
				curData.UpdateTracking(actorId);
				_dataContext.BaseOrderFormPayments.Add(curData);
				updated.Add(curData);
			}
		}
		await _dataContext.SaveChangesAsync();
		return updated;
	}
	/// <summary>
	/// Save the list of BaseOrderFormPaymentEntity of an order, removing the existing payments that are not in the list
	/// </summary>
	public virtual async Task<IEnumerable<BaseOrderFormPaymentEntity>> SaveAsync(Guid applicationId, OrderId orderId, IEnumerable<BaseOrderFormPaymentEntity> orderPayments, Guid actorId)
	{
		// Works out which stored payments of the order are missing from the new list. For example,
		// if the stored payments are A, B and C and the list holds A plus a payment with an empty
		// id, then B and C are deleted, A is updated and the new one is inserted. Each listed
		// payment is also given this order's id.
		var orderPaymentsExist = await GetByOrderAsync(applicationId, orderId);
		var orderPaymentsExistIds = orderPaymentsExist.Select(x => x.PaymentId).ToList();
		if (orderPayments != null && orderPayments.Any())
		{
			orderPayments.ForEach(o =>
			{
				if (orderPaymentsExistIds.Contains(o.PaymentId))
				{
					orderPaymentsExistIds.Remove(o.PaymentId);
				}
				o.OrderId = orderId;
			});
		}
		return await SaveAsyncByOrder(applicationId, orderPaymentsExistIds, orderPayments, actorId);
	}
	/// <summary>
	/// Uses createIfNewer = true, so payments that are not found are created.
	/// </summary>
	public virtual async Task<IEnumerable<BaseOrderFormPaymentEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderPaymentPatchUpdateModel> orderPayments, Guid actorId)
	{
		return await PatchUpdateAsync(applicationId, orderPayments, true, actorId);
	}
	/// <summary>
	/// When createIfNewer is false, items with no id or an unknown id are skipped and left out of
	/// the result.
	/// </summary>
	public virtual async Task<IEnumerable<BaseOrderFormPaymentEntity>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderPaymentPatchUpdateModel> orderPayments, bool createIfNewer, Guid actorId)
	{
		List<BaseOrderFormPaymentEntity> updated = new List<BaseOrderFormPaymentEntity>();
		foreach (var orderPayment in orderPayments)
		{
			var isNew = false;
			BaseOrderFormPaymentEntity curData = null;
			if (orderPayment.PaymentId != null && orderPayment.PaymentId != Guid.Empty)
			{
				curData = await FindAsync(applicationId, orderPayment.PaymentId.Value);
				isNew = false;
			}
			else
			{
				// The id is generated on the patch model before it is mapped, so the new entity
				// starts from this model.
				orderPayment.PaymentId = Guid.NewGuid();
				isNew = true;
			}
			if (curData == null)
			{
				// A caller-supplied id that matches no stored row also counts as new, and the
				// entity is built from the patch model.
				isNew = true;
				curData = orderPayment.AutoMap<OrderPaymentPatchUpdateModel, BaseOrderFormPaymentEntity>();
			}
			if (createIfNewer == false && isNew == true)
			{
				continue;
			}
			// Each field is copied only when the patch gives it a value. A patch cannot set a
			// string field to empty or a value field to null.
			if (!string.IsNullOrEmpty(orderPayment.Description))
			{
				curData.Description = orderPayment.Description;
			}
			if (!string.IsNullOrEmpty(orderPayment.BillingAddressId))
			{
				curData.BillingAddressId = orderPayment.BillingAddressId;
			}
			if (!string.IsNullOrEmpty(orderPayment.CustomerId))
			{
				curData.CustomerId = orderPayment.CustomerId;
			}
			if (!string.IsNullOrEmpty(orderPayment.PaymentDescriptionStatus))
			{
				curData.PaymentDescriptionStatus = orderPayment.PaymentDescriptionStatus;
			}
			if (orderPayment.PaymentMethodId != null)
			{
				curData.PaymentMethodId = orderPayment.PaymentMethodId.Value;
			}
			if (!string.IsNullOrEmpty(orderPayment.PaymentMethodName))
			{
				curData.PaymentMethodName = orderPayment.PaymentMethodName;
			}
			if (!string.IsNullOrEmpty(orderPayment.CustomerName))
			{
				curData.CustomerName = orderPayment.CustomerName;
			}
			if (!string.IsNullOrEmpty(orderPayment.ValidationCode))
			{
				curData.ValidationCode = orderPayment.ValidationCode;
			}
			if (!string.IsNullOrEmpty(orderPayment.AuthorizationCode))
			{
				curData.AuthorizationCode = orderPayment.AuthorizationCode;
			}
			if (!string.IsNullOrEmpty(orderPayment.TransactionType))
			{
				curData.TransactionType = orderPayment.TransactionType;
			}
			if (!string.IsNullOrEmpty(orderPayment.ProviderTransactionId))
			{
				curData.ProviderTransactionId = orderPayment.ProviderTransactionId;
			}
			if (!string.IsNullOrEmpty(orderPayment.TransactionId))
			{
				curData.TransactionId = orderPayment.TransactionId;
			}
			if (orderPayment.Amount.HasValue)
			{
				// Read through the float's shortest text, so 12345678 stays 12345678 and 19.99 stays
				// 19.99 (a direct cast keeps only 7 significant digits).
				curData.Amount = decimal.Parse(orderPayment.Amount.Value.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
			}
			if (!string.IsNullOrEmpty(orderPayment.InvoiceNumber))
			{
				curData.InvoiceNumber = orderPayment.InvoiceNumber;
			}
			if (orderPayment.PaymentType.HasValue)
			{
				curData.PaymentType = orderPayment.PaymentType.Value;
			}
			if (orderPayment.StatusEnumObj.HasValue)
			{
				curData.StatusEnumObj = orderPayment.StatusEnumObj.Value;
			}

			if (orderPayment.MetaContentType != null)
			{
				curData.MetaContentType = orderPayment.MetaContentType;
			}
			if (orderPayment.MetadataContentObjs != null)
			{
				curData.MetadataContentObjs = orderPayment.MetadataContentObjs;
			}
			// The application id is set last, so an auto-mapped entity ends up in the caller's
			// application whatever the model carried.
			curData.ApplicationId = applicationId;
			if (isNew == true)
			{
				curData.CreateTracking(actorId);
				curData.UpdateTracking(actorId);
				_dataContext.BaseOrderFormPayments.Add(curData);
			}
			else
			{
				curData.UpdateTracking(actorId);
				_dataContext.BaseOrderFormPayments.Update(curData);
			}
			updated.Add(curData);
		}
		await _dataContext.SaveChangesAsync();
		return updated;
	}
	#endregion
	#region Remove
	/// <summary>
	/// Loads the matching rows as tracked entities and then removes them. Ids that match nothing
	/// are ignored. The removed entities are returned.
	/// </summary>
	public virtual async Task<IEnumerable<BaseOrderFormPaymentEntity>> DeleteAsync(Guid applicationId, IEnumerable<Guid> ids, Guid actorId)
	{
		var res = await _dataContext.BaseOrderFormPayments
			.Where(x => x.ApplicationId == applicationId && ids.Contains(x.PaymentId)).ToListAsync();
		_dataContext.BaseOrderFormPayments.RemoveRange(res);
		await _dataContext.SaveChangesAsync();
		return res;
	}
	#endregion
	#region Protected methods
	/// <summary>
	/// The deletions are committed in their own SaveChangesAsync before the save runs. If the save
	/// then throws, such as on an empty OrderId, the removed payments stay removed.
	/// </summary>
	protected virtual async Task<IEnumerable<BaseOrderFormPaymentEntity>> SaveAsyncByOrder(Guid applicationId, IEnumerable<Guid> paymentIdsToRemove, IEnumerable<BaseOrderFormPaymentEntity> orderPayments, Guid actorId)
	{
		if (paymentIdsToRemove.Any())
		{
			await DeleteAsync(applicationId, paymentIdsToRemove, actorId);
		}
		// A null list saves nothing; the order's existing payments are still removed above.
		return await SaveAsync(applicationId, orderPayments ?? Enumerable.Empty<BaseOrderFormPaymentEntity>(), actorId);
	}
	/// <summary>
	/// Returns a composed, unexecuted query, and every filter is combined with AND. Within a list
	/// filter (statuses, transaction ids, search terms), the values are combined with OR.
	/// </summary>
	protected virtual IQueryable<BaseOrderFormPaymentEntity> BuildQuery(Guid applicationId, OrderPaymentQueryModel queryModel)
	{
		IQueryable<BaseOrderFormPaymentEntity> query;
		if (queryModel.MetaDataQueries != null && queryModel.MetaDataQueries.Count > 0)
		{
			var @params = new Dictionary<string, object>();
			// BuildMetadataQuery fills the parameter dictionary that the SQL fragment refers to.
			// TryAdd keeps any @ApplicationId entry already placed there.
			var jsonColumnFilterSQLScript = queryModel.BuildMetadataQuery<BaseOrderFormPaymentEntity>(@params);
			var sqlQueryString = $"SELECT * FROM dbo.{BaseOrderFormPaymentTableName} WHERE [ApplicationId]=@ApplicationId ";
			@params.TryAdd("@ApplicationId", applicationId.ToString());
			if (!string.IsNullOrEmpty(jsonColumnFilterSQLScript))
			{
				sqlQueryString += "AND [MetadataContent] IS NOT NULL AND " + jsonColumnFilterSQLScript;
			}
			// LINQ filters added later are composed on top of this raw SQL query.
			query = _dataContext.BaseOrderFormPayments.FromSqlRaw(sqlQueryString, @params.ConvertToSqlParameters());
		}
		else
		{
			query = _dataContext.BaseOrderFormPayments.Where(x => x.ApplicationId == applicationId);
		}

		// Folds the single status into the list, which changes the caller's model. For example, a
		// StatusEnumObj of X with a StatusEnumObjs of [Y] becomes [Y, X] and matches either one.
		if (queryModel.StatusEnumObj.HasValue)
		{
			var statuses = new List<PaymentStatusEnum> { queryModel.StatusEnumObj.Value };
			if (queryModel.StatusEnumObjs != null && queryModel.StatusEnumObjs.Any())
			{
				queryModel.StatusEnumObjs.AddRange(statuses);
			}
			else
			{
				queryModel.StatusEnumObjs = statuses;
			}
		}
		if (queryModel.StatusEnumObjs != null && queryModel.StatusEnumObjs.Any())
		{
			var predicate = PredicateBuilder.New<BaseOrderFormPaymentEntity>();
			// Statuses are compared as their integer values against the Status column.
			foreach (var status in queryModel.StatusEnumObjs.Select(x => (int)x))
			{
				predicate = predicate.Or(x => x.Status == status);
			}
			query = query.Where(predicate);
		}
		if (queryModel.TransactionIds != null && queryModel.TransactionIds.Any())
		{
			var predicate = PredicateBuilder.New<BaseOrderFormPaymentEntity>();
			foreach (var transactionId in queryModel.TransactionIds)
			{
				predicate = predicate.Or(x => x.TransactionId == transactionId);
			}
			query = query.Where(predicate);
		}
		if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
		{
			var predicate = PredicateBuilder.New<BaseOrderFormPaymentEntity>();
			foreach (var textSearch in queryModel.ListTextSearch)
			{
				// A row matches if any one term appears in either its metadata text or its
				// transaction id.
				predicate = predicate.Or(q => q.MetadataContent.Contains(textSearch) || q.TransactionId.Contains(textSearch));
			}
			query = query.Where(predicate);
		}
		if (!string.IsNullOrEmpty(queryModel.FullTextSearch))
		{
			var fullTextSearch = queryModel.FullTextSearch;
			query = query.Where(q => q.MetadataContent.Contains(fullTextSearch) || q.TransactionId.Contains(fullTextSearch));
		}
		if (queryModel.RequiredTransactionId.HasValue)
		{
			// A false value applies no filter. It does not select payments without a transaction
			// id.
			if (queryModel.RequiredTransactionId.Value == true)
			{
				query = query.Where(x => !string.IsNullOrWhiteSpace(x.TransactionId));
			}
		}
		if (queryModel.PaymentMethodId.HasValue)
		{
			query = query.Where(x =>
					x.PaymentMethodId == queryModel.PaymentMethodId);
		}
		if (queryModel.PaymentType.HasValue)
		{
			query = query.Where(x =>
					x.PaymentType == queryModel.PaymentType);
		}
		if (!string.IsNullOrEmpty(queryModel.CustomerId))
		{
			// Lower-cases both sides, so the customer id match ignores case.
			query = query.Where(x =>
					x.CustomerId.ToLower() == queryModel.CustomerId.ToLower());
		}
		if (queryModel.FromDate.HasValue)
		{
			// Only the date parts are compared, so both ends are inclusive. A payment submitted
			// late on the ToDate's day still matches.
			query = query.Where(x =>
					x.SubmittedTime.Date >= queryModel.FromDate.Value.Date);
		}
		if (queryModel.ToDate.HasValue)
		{
			query = query.Where(x =>
					x.SubmittedTime.Date <= queryModel.ToDate.Value.Date);
		}
		if (queryModel.OrderId.HasValue)
		{
			query = query.Where(x => x.OrderId == queryModel.OrderId);
		}
		// The newest-first default applies only when no Sort is given. When Sort is given, the
		// order comes from the paging call in GetAllAsync, and ListAllAsync returns rows
		// unordered.
		if (string.IsNullOrEmpty(queryModel.Sort))
		{
			query = query.OrderByDescending(x => x.SubmittedTime);
		}
		return query;
	}
	#endregion
}
