/*
 * Derives transaction control ids from payments, and compares a payment with its transaction
 * control record field by field to give per-field match flags and an overall result.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Framework.Entities.Metadata.Extensions;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Interfaces;

namespace GALREVAN.OrderService.Business
{
    public static class OrderPaymentExtensions
    {
        /// <summary>
        /// The input is the prefix followed by the PaymentId text. This is the same input SaveAsync
        /// hashes for a record whose OriginalPaymentId is that text.
        /// </summary>
        public static Guid GetTransactionControlId(this IPayment payment)
        {
            return
                GuidUtils.GenerateGuidFromString(IPaymentTransactionControlRepository.PrefixGenerateId + payment.PaymentId);
        }

        /// <summary>
        /// The response's OrderNumber comes from the payment's InvoiceNumber. CustomerId is copied
        /// but not compared.
        /// </summary>
        public static PaymentTransactionControlResponseModel ConvertToPaymentTransactionControlResponseModel(this IPayment payment, OrderFormPaymentTransactionControlEntity transactionControl)
        {
            PaymentTransactionControlResponseModel result = new()
            {
                PaymentId = payment.PaymentId,

                TransactionId = payment.TransactionId,
                OrderNumber = payment.InvoiceNumber,
                CustomerId = payment.CustomerId,
                CustomerName = payment.CustomerName,
                Description = payment.Description,
                Amount = payment.Amount,
                BillingCurrency = payment.GetMetadataValue(nameof(OrderPaymentTransactionControlMetadataModel.BillingCurrency)),
                SubmittedTime = payment.SubmittedTime,
                StatusEnumObj = payment.StatusEnumObj,
                TransactionControl = transactionControl,
                AutoCheckMatchResult = new()
            };

            // All seven checks run even after one fails, so each flag is set on its own. A flag is
            // only ever set to true, and allMatch stays true only when every check passes. With a
            // null control, each comparison is made against null, so a payment field that is
            // itself null counts as a match.
            bool allMatch = true;
            #region Check match.
            // Check match.
            if (result.TransactionId == result.TransactionControl?.TransactionId)
            {
                result.AutoCheckMatchResult.TransactionIdMatch = true;
            }
            else
            {
                allMatch = false;
            }
            if (result.OrderNumber == result.TransactionControl?.OrderNumber)
            {
                result.AutoCheckMatchResult.OrderNumberMatch = true;
            }
            else
            {
                allMatch = false;
            }

            if (result.CustomerName == result.TransactionControl?.CustomerName)
            {
                result.AutoCheckMatchResult.CustomerNameMatch = true;
            }
            else
            {
                allMatch = false;
            }
            if (result.Description == result.TransactionControl?.Description)
            {
                result.AutoCheckMatchResult.DescriptionMatch = true;
            }
            else
            {
                allMatch = false;
            }
            if (result.Amount == result.TransactionControl?.Amount)
            {
                result.AutoCheckMatchResult.AmountMatch = true;
            }
            else
            {
                allMatch = false;
            }
            // Only the dates are compared, so 10:00 and 23:59 on the same day match. A missing
            // time on either side fails the check.
            if (result.SubmittedTime != null
                && result.TransactionControl?.SubmittedTime != null
                && result.SubmittedTime.Value.Date == result.TransactionControl.SubmittedTime.Value.Date)
            {
                result.AutoCheckMatchResult.SubmittedTimeMatch = true;
            }
            else
            {
                allMatch = false;
            }
            if (result.StatusEnumObj == result.TransactionControl?.StatusEnumObj)
            {
                result.AutoCheckMatchResult.StatusEnumObjMatch = true;
            }
            else
            {
                allMatch = false;
            }
            #endregion

            result.AutoCheckMatchAll = allMatch;

            return result;
        }
    }

}
