/*
 * Persists order payments and keeps the owning order in step with them. A full save loads the
 * stored payment or starts a new entity, copies the incoming payment's fields onto it, and saves
 * it. It then patches the order's status from the saved payment status and clears the order's
 * cache entry before converting the result back to a payment. Patch updates go to the repository
 * in bulk and only clear the cache for each returned payment's order; they do not change order
 * status.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.OrderService.Entities.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.OrderService.Business.Payment
{
    public class PaymentService : IPaymentService
    {
        private readonly IOrderPaymentRepository _paymentRepository;
        private readonly IOrderPaymentFactory _orderPaymentFactory;
        private readonly IOrderService _orderService;

        public PaymentService(
            IOrderPaymentRepository paymentRepository,
            IOrderPaymentFactory orderPaymentFactory,
            IOrderService orderService)
        {
            _paymentRepository = paymentRepository;
            _orderPaymentFactory = orderPaymentFactory;
            _orderService = orderService;
        }

        public virtual async Task<IPayment> FindAsync(Guid applicationId, Guid id)
        {
            return await _paymentRepository.FindAsync(applicationId, id);
        }

        /// <summary>
        /// The payment must carry its own non-empty ApplicationId, which becomes the application
        /// scope; callers holding a separate application id use the other overload.
        /// </summary>
        public virtual Task<IPayment> SaveAsync(IPayment payment, RequestUser actor)
        {
            if (payment.ApplicationId == Guid.Empty)
                throw new ArgumentException("ApplicationIdCannotBeEmpty");

            return SaveAsync(payment.ApplicationId, payment, actor);
        }

        public virtual async Task<IPayment> SaveAsync(Guid applicationId, IPayment payment, RequestUser actor)
        {
            // The lookup is by PaymentId, and a miss falls back to a fresh entity, so this one
            // path both inserts and updates.
            var entity = await _paymentRepository.FindAsync(applicationId, payment.PaymentId) ?? new BaseOrderFormPaymentEntity();

            entity.PaymentId = payment.PaymentId;
            entity.OrderId = payment.OrderId;
            entity.OrderFormId = payment.OrderFormId;

            entity.StatusEnumObj = payment.StatusEnumObj;

            entity.TransactionTypeObj = payment.TransactionTypeObj;
            entity.TransactionType = payment.TransactionType;
            entity.TransactionId = payment.TransactionId;
            entity.ProviderTransactionId = payment.ProviderTransactionId;
            entity.InvoiceNumber = payment.InvoiceNumber;

            entity.PaymentMethodId = payment.PaymentMethodId;
            entity.PaymentMethodName = payment.PaymentMethodName;

            entity.CustomerId = payment.CustomerId;
            entity.CustomerName = payment.CustomerName;
            entity.BillingAddressId = payment.BillingAddressId;

            entity.Amount = payment.Amount;

            entity.SubmittedTime = payment.SubmittedTime;
            entity.SubmittedUserId = payment.SubmittedUserId;

            entity.MetaContentType = payment.MetaContentType;
            entity.MetadataContentObjs = payment.MetadataContentObjs;

            entity.Description = payment.Description;
            entity.PaymentDescriptionStatus = payment.PaymentDescriptionStatus;

            // From here on the saved entity is used rather than the incoming payment, so the order
            // status below follows what the repository stored.
            var result = await _paymentRepository.SaveAsync(applicationId, entity, actor.UserId);

            // Example: a saved status of PartiallyRefunded patches the order to Paid; any status
            // not named in ConvertOrderStatus sets it to Pending.
            await _orderService.PatchUpdateAsync(
                applicationId,
                new OrderPatchRequestModel
                {
                    Id = payment.OrderId,
                    StatusEnumObj = ConvertOrderStatus(result.StatusEnumObj)
                }, actor);

            // Runs only after the status patch has been awaited.
            _orderService.InvalidCache(applicationId, new OrderId(payment.OrderId));

            return await _orderPaymentFactory.ConvertEntityToOrderPayment(result);
        }

        public virtual async Task<IPayment> PatchUpdateAsync(Guid applicationId, OrderPaymentPatchUpdateModel paymentModel, RequestUser actor)
        {
            // Wraps the model in a one-element array; yields null when the repository returns no
            // payments.
            var result = await PatchUpdateAsync(applicationId, new[] { paymentModel }, actor);
            return result.FirstOrDefault();
        }

        public virtual async Task<IEnumerable<IPayment>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderPaymentPatchUpdateModel> paymentModels, RequestUser actor)
        {
            // Defaults createIfNewer to true.
            return await PatchUpdateAsync(applicationId, paymentModels, true, actor);
        }

        public virtual async Task<IEnumerable<IPayment>> PatchUpdateAsync(Guid applicationId, IEnumerable<OrderPaymentPatchUpdateModel> paymentModels, bool createIfNewer, RequestUser actor)
        {
            // createIfNewer goes to the repository unchanged; this service gives it no meaning of
            // its own.
            var result = await _paymentRepository.PatchUpdateAsync(applicationId, paymentModels, createIfNewer, actor.UserId);
            // Invalidates once per returned payment, so several payments on one order clear that
            // order repeatedly.
            foreach (var payment in result)
                _orderService.InvalidCache(applicationId, (OrderId)payment.OrderId);
            return await _orderPaymentFactory.ConvertEntityToOrderPayment(result);
        }

        /// <summary>
        /// Success and both refund states count as Paid, Cancelled stays Cancelled, and every other
        /// value falls to Pending.
        /// </summary>
        private static OrderStatusEnum ConvertOrderStatus(PaymentStatusEnum status)
        {
            switch (status)
            {
                case PaymentStatusEnum.Success:
                case PaymentStatusEnum.Refunded:
                case PaymentStatusEnum.PartiallyRefunded:
                    return OrderStatusEnum.Paid;
                case PaymentStatusEnum.Cancelled:
                    return OrderStatusEnum.Cancelled;
                default:
                    return OrderStatusEnum.Pending;
            }
        }
    }
}
