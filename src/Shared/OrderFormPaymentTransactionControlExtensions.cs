/*
 * Builds a transaction control's Guid from the repository's PrefixGenerateId joined to its
 * TransactionId, passing that text to GuidUtils.GenerateGuidFromString; no other field of the
 * control takes part.
 */
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities;
using System;

namespace GALREVAN.OrderService.Business.Shared
{
    public static class OrderFormPaymentTransactionControlExtensions
    {
        public static Guid GetTransactionControlId(this OrderFormPaymentTransactionControlEntity transactionControl)
        {
            return GuidUtils.GenerateGuidFromString(IPaymentTransactionControlRepository.PrefixGenerateId + transactionControl.TransactionId);
        }
    }
}
