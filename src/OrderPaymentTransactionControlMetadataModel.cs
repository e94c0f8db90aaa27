namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// The metadata fields of a payment that reconciliation reads, named after their FieldName.
    /// </summary>
    public class OrderPaymentTransactionControlMetadataModel
    {
        public string BillingCurrency { get; set; }
    }
}
