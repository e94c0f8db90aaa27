using GALREVAN.Framework.Business;
using GALREVAN.OrderService.Entities.Interfaces;

namespace GALREVAN.OrderService.Business.Payment;

/// <summary>
/// Provides the business unit of work on payment
/// </summary>
public interface IPaymentService
{
    /// <summary>
    /// Find a payment by its id
    /// </summary>
    /// <param name="id">payment id</param>
    /// <returns>the payment instance</returns>
    Task<IPayment> FindAsync(Guid applicationId, Guid id);

    /// <summary>
    /// Save payment
    /// </summary>
    /// <param name="payment">The instance that needs to save</param>
    /// <param name="actor">The user who performs operation</param>
    Task<IPayment> SaveAsync(IPayment payment, RequestUser actor);

    /// <summary>
    /// Save payment, if applicationId is specified
    /// </summary>
    /// <param name="payment">The instance that needs to save</param>
    /// <param name="actor">The user who Perform operation</param>
    Task<IPayment> SaveAsync(Guid applicationId, IPayment payment, RequestUser actor);

    /// <summary>
    /// Perform patch update of payment. Only fields in payment request will be updated in db
    /// </summary>
    /// <param name="paymentModel">The payment update request model</param>
    /// <param name="actor">The user who performs operation</param>
    ///<remarks>Only update if newer. If it does not exist, do nothing</remarks>
    Task<IPayment> PatchUpdateAsync(Guid applicationId, OrderPaymentPatchUpdateModel paymentModel, RequestUser actor);

    /// <summary>
    /// Perform patch update of list of payments. Only fields in payment request will be updated in db
    /// </summary>
    /// <param name="paymentModels">The list of payment update request model</param>
    /// <param name="actor">The user who performs operation</param>
    ///<remarks>Only update if newer. If it does not exist, do nothing</remarks>
    Task<IEnumerable<IPayment>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderPaymentPatchUpdateModel> paymentModels, RequestUser actor);

    /// <summary>
    /// Perform patch update of list of payments. Only fields in payment request will be updated in db
    /// </summary>
    /// <param name="paymentModels">The list of payment update request model</param>
    /// <param name="actor">The user who performs operation</param>
    /// <param name="createIfNewer">If true, the payment will be added if there is no corresponding payment in db If false, do nothing</param>
    Task<IEnumerable<IPayment>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderPaymentPatchUpdateModel> paymentModels, bool createIfNewer, RequestUser actor);
}
