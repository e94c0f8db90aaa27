namespace GALREVAN.OrderService.Entities.Enums
{
    /// <summary>
    /// Kind of a payment transaction; kept beside the TransactionType text of a payment.
    /// </summary>
    public enum TransactionTypeEnum
    {
    }
}
