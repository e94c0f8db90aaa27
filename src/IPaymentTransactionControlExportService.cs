namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Exports the payments of a query with their reconciliation records to an Excel workbook.
    /// </summary>
    public interface IPaymentTransactionControlExportService
    {
        Task<MemoryStream> ExportExcelPaymentsTransactionControlAsync(Guid applicationId, OrderPaymentQueryModel queryModel);
    }
}
