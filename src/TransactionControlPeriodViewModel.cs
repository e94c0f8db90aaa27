/*
 * Extends the transaction control period entity with an in-memory stream holding a transaction
 * controls file.
 */
using System.IO;
using GALREVAN.OrderService.Entities;

namespace GALREVAN.OrderService.Business
{
    public class TransactionControlPeriodViewModel : TransactionControlPeriodEntity
    {
        public MemoryStream TransactionControlsFile { get; set; }
    }
}
