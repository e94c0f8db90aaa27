/*
 * Declares the storage operations for payment transaction control records, each taking an
 * application id that scopes the data, and holds the prefix used to derive record ids.
 */
namespace GALREVAN.OrderService.Business
{
    using GALREVAN.OrderService.Entities;

    public interface IPaymentTransactionControlRepository
    {
        /// <summary>
        /// Prepended to a payment id or transaction id before GenerateGuidFromString. Both
        /// SaveAsync and GetTransactionControlId use it, so changing it changes the derived ids on
        /// both sides.
        /// </summary>
        static string PrefixGenerateId = "transaction-control-";
        Task<IEnumerable<OrderFormPaymentTransactionControlEntity>> GetAllByPeriodAsync(
            Guid applicationId, Guid periodId);
        Task<OrderFormPaymentTransactionControlEntity> FindAsync(Guid applicationId, Guid id);

        Task<IEnumerable<OrderFormPaymentTransactionControlEntity>> FindAsync(
            Guid applicationId, IEnumerable<Guid> ids);

        Task<OrderFormPaymentTransactionControlEntity> FindByTransactionIdAsync(
            Guid applicationId, string transactionId);

        Task<OrderFormPaymentTransactionControlEntity> SaveAsync(
            Guid applicationId, OrderFormPaymentTransactionControlEntity transaction);

        Task<IEnumerable<OrderFormPaymentTransactionControlEntity>> SaveAsync(
            Guid applicationId, IEnumerable<OrderFormPaymentTransactionControlEntity> transactions);
        Task<IEnumerable<OrderFormPaymentTransactionControlEntity>> DeleteAsync(
            Guid applicationId, IEnumerable<Guid> ids, Guid actorId);
    }
}
