/*
 * Contract for turning a filtered payment query for one application into an Excel report stream.
 */
namespace GALREVAN.OrderService.Business.Payment.Export
{
    public interface IPaymentExportService
    {
        Task<MemoryStream> ExportExcelPaymentsAsync(Guid applicationId, OrderPaymentQueryModel queryModel);
    }
}
