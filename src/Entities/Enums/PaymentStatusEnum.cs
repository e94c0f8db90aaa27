namespace GALREVAN.OrderService.Entities.Enums
{
    /// <summary>
    /// Status of a payment. The order matters: statuses up to Cancelled are still open (a payment
    /// of the same method may be reused), and statuses from PartiallyCaptured on count as captured.
    /// The exports name some statuses differently; those names are aliases of the same values.
    /// </summary>
    public enum PaymentStatusEnum
    {
        Initialized = 0,
        Pending = 1,
        Paying = Pending,
        PaymentStarted = Pending,
        Hold = 2,
        PaymentDefer = Hold,
        PaymentPostponed = Hold,
        AwaitingExternalProcessing = 3,
        Failed = 4,
        PaymentFailure = Failed,
        Cancelled = 5,
        Approved = 6,
        PartiallyCaptured = 7,
        Captured = 8,
        Success = 9,
        PaymentFinish = Success,
        Reconciled = 10,
        PaymentOnline = Reconciled,
        SessionFinish = Reconciled,
        PartiallyRefunded = 11,
        Refunded = 12
    }
}
