namespace GALREVAN.OrderService.Entities.Enums
{
    /// <summary>
    /// Status of a reconciliation period, stored as a number.
    /// </summary>
    public enum TransactionControlPeriodStatusEnum
    {
    }
}
