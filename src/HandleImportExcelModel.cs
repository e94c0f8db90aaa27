/*
 * Pairs a transaction control period entity with a full file path string.
 */
using GALREVAN.OrderService.Entities;

namespace GALREVAN.OrderService.Business
{
    public class HandleImportExcelModel
    {
        public TransactionControlPeriodEntity TransactionControlPeriodEntity { get; set; }
        public string FullPath { get; set; }
    }
}
