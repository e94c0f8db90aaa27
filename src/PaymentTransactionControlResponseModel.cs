/*
 * Holds the results of reconciling payments against transaction-control records: each payment's
 * details, the matched control entry and field-by-field match flags, plus the outcome of importing
 * control records from an Excel file.
 */
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Enums;

namespace GALREVAN.OrderService.Business
{
    public class PaymentTransactionControlResponseModel
    {
        public Guid PaymentId { get; set; }
        public string TransactionId { get; set; }
        public string OrderNumber { get; set; }
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Amount, SubmittedTime and status are nullable here, unlike their non-nullable
        /// counterparts on OrderPayment.
        /// </summary>
        public decimal? Amount { get; set; }
        public string BillingCurrency { get; set; }
        public DateTime? SubmittedTime { get; set; }
        public PaymentStatusEnum? StatusEnumObj { get; set; }
        public OrderFormPaymentTransactionControlEntity TransactionControl { get; set; }
        public PaymentTransactionControlAutoCheckMatchResult AutoCheckMatchResult { get; set; }
        /// <summary>
        /// A separate flag; nothing here derives it from the individual results in
        /// AutoCheckMatchResult.
        /// </summary>
        public bool AutoCheckMatchAll { get; set; }
    }
    public class PaymentTransactionControlAutoCheckMatchResult
    {
        public bool TransactionIdMatch { get; set; }
        public bool OrderNumberMatch { get; set; }
        public bool CustomerNameMatch { get; set; }
        public bool DescriptionMatch { get; set; }
        public bool AmountMatch { get; set; }
        public bool SubmittedTimeMatch { get; set; }
        public bool StatusEnumObjMatch { get; set; }
    }
    public class TransactionControlResponseImportExcelModel
    {
        /// <summary>
        /// TotalRecords is set on its own, and nothing here ties it to the count of
        /// TransactionControls.
        /// </summary>
        public int TotalRecords { get; set; }
        public List<OrderFormPaymentTransactionControlEntity> TransactionControls { get; set; }
        public bool ValidTemplate { get; set; }
    }
}
