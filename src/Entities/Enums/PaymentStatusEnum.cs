namespace GALREVAN.OrderService.Entities.Enums
{
    /// <summary>
    /// Status of a payment. The order matters: statuses up to Cancelled are still open (a payment
    /// of the same method may be reused), and statuses from PartiallyCaptured on count as captured.
    /// </summary>
    public enum PaymentStatusEnum
    {
        Initialized = 0,
        Pending = 1,
        Hold = 2,
        AwaitingExternalProcessing = 3,
        Failed = 4,
        Cancelled = 5,
        Approved = 6,
        PartiallyCaptured = 7,
        Captured = 8,
        Success = 9,
        Reconciled = 10,
        PartiallyRefunded = 11,
        Refunded = 12
    }
}
