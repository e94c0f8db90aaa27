using GALREVAN.OrderService.Entities;
using Syncfusion.XlsIO;

namespace GALREVAN.OrderService.Business.Models
{
    /// <summary>
    /// Holds a Syncfusion IWorkbook together with a list of transaction control entities, a record
    /// count, and a flag for whether the template is valid.
    /// </summary>
    public class TransactionControlValidateImportExcelModel
    {
        public IWorkbook Workbook { get; set; }
        public List<OrderFormPaymentTransactionControlEntity> TransactionControlsValid { get; set; }
        public int TotalRecords { get; set; }
        public bool ValidTemplate { get; set; }
    }
}
