/*
 * Extension helpers that find or create an order group's forms and payments, mostly around the
 * form named or typed "Default". Creation casts the interfaces to the concrete OrderGroup and
 * OrderForm and appends to their entity lists, so new items become part of the group.
 * GetOrCreatePayment and GetOrCreateFirstPayment need a default form to exist, and both create
 * payments through CreatePayment.
 */
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.OrderService.Entities.Interfaces;

namespace GALREVAN.OrderService.Business
{
    public static class OrderExtensions
    {
        /// <summary>
        /// Matches on Name only, unlike GetFirstForm, which also accepts Type. Returns null when no
        /// such form exists.
        /// </summary>
        public static IEnumerable<ILineItem> GetFirstFormLineItems(this IOrderGroup orderGroup)
        {
            return orderGroup.OrderForms.FirstOrDefault(x => x.Name.Equals("Default", StringComparison.OrdinalIgnoreCase))?.LineItems;
        }

        /// <summary>
        /// Finds a form by name or type. If there is none, it builds one whose OrderFormId is
        /// derived from the order id's text followed by the type. FillMissingEntityInfo uses that
        /// same input string, so a form created here gets the same source for its id there.
        /// </summary>
        public static IOrderForm GetOrCreateFirstForm(this IOrderGroup orderGroup, string orderFormType)
        {
            // A null or empty type becomes "Default", for the lookup and for a new form.
            var type = string.IsNullOrEmpty(orderFormType) ? "Default" : orderFormType;
            var orderForm = orderGroup.GetFirstForm(type);

            if (orderForm != null)
            {
                return orderForm;
            }

            var applicationId = orderGroup.ApplicationId;
            var orderId = orderGroup.Id;

            var result = new OrderForm
            {
                Name = type,
                Type = type,
                ApplicationId = applicationId,
                OrderId = orderId,
                OrderFormId = GuidUtils.GenerateGuidFromString(orderId + type)
            };

            if (orderGroup.OrderForms != null)
            {
                // The group's forms are replaced by a list that also holds the new form, so the
                // group keeps it.
                var group = (OrderGroup)orderGroup;
                group.OrderFormEntities = group.OrderFormEntities.Append(result).ToList();
            }

            return result;
        }

        public static IOrderForm GetFirstForm(this IOrderGroup orderGroup, string orderFormName)
        {
            return orderGroup.OrderForms.FirstOrDefault(x => x.Name.Equals(orderFormName, StringComparison.OrdinalIgnoreCase)
                || x.Type.Equals(orderFormName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Prefers the form whose id equals the payment's OrderFormId. Otherwise it falls back to
        /// the form that already lists a payment with the same PaymentId, and returns null if
        /// neither exists.
        /// </summary>
        public static IOrderForm GetFirstForm(this IOrderGroup orderGroup, IPayment payment)
        {
            var orderForm = orderGroup.OrderForms.FirstOrDefault(x => x.OrderFormId == payment.OrderFormId);

            if (orderForm != null)
            {
                return orderForm;
            }

            return orderGroup.OrderForms.FirstOrDefault(f => f.Payments.Any(x => x.PaymentId == payment.PaymentId));
        }

        public static IPayment GetFirstPayment(this IOrderGroup orderGroup)
        {
            var defaultForm =
                orderGroup.OrderForms.FirstOrDefault(x => x.Name.Equals("Default", StringComparison.OrdinalIgnoreCase) ||
                   x.Type.Equals("Default", StringComparison.OrdinalIgnoreCase));

            // Null when no default form exists.
            return defaultForm?.Payments.FirstOrDefault();
        }

        /// <summary>
        /// Throws ArgumentException "OrderFormNotFound" when there is no default form. Otherwise it
        /// reuses the first payment of the given method whose status enum value is not above
        /// Cancelled, and creates a payment only when none qualifies.
        /// </summary>
        public static IPayment GetOrCreatePayment(this IOrderGroup orderGroup, Guid paymentMethodId)
        {
            var defaultForm = orderGroup.GetFirstForm("Default");
            if (defaultForm == null)
            {
                throw new ArgumentException("OrderFormNotFound");
            }
            var payment = defaultForm
                ?.Payments
                ?.FirstOrDefault(x => x.PaymentMethodId == paymentMethodId && (int)x.StatusEnumObj <= (int)PaymentStatusEnum.Cancelled);

            if (payment == null)
            {
                payment = orderGroup.CreatePayment(defaultForm);
                // CreatePayment has already added the payment to defaultForm. This line adds it
                // only to a ToList() copy, so it is not added twice.
                defaultForm.Payments.ToList().Add(payment);
            }

            return payment;
        }

        /// <summary>
        /// Passes no id, so the lookup is skipped and a new payment is created on every call.
        /// </summary>
        public static IPayment GetOrCreateFirstPayment(this IOrderGroup orderGroup)
        {
            return orderGroup.GetOrCreateFirstPayment(null);
        }

        /// <summary>
        /// With an id, returns that payment from the default form if it is there. Otherwise, or
        /// when the id is null, a new payment is created. A missing default form throws as in
        /// GetOrCreatePayment.
        /// </summary>
        public static IPayment GetOrCreateFirstPayment(this IOrderGroup orderGroup, Guid? paymentId)
        {
            var defaultForm = orderGroup.GetFirstForm("Default");
            if (defaultForm == null)
            {
                throw new ArgumentException("OrderFormNotFound");
            }
            IPayment payment = null;

            if (paymentId != null)
            {
                payment = defaultForm
                    ?.Payments
                    ?.FirstOrDefault(x => x.PaymentId == paymentId.Value);
            }

            if (payment == null)
            {
                payment = orderGroup.CreatePayment(defaultForm);
                defaultForm.Payments.ToList().Add(payment);
            }

            return payment;
        }

        /// <summary>
        /// Builds an Initialized payment from the group's application, order and customer fields,
        /// with a fresh PaymentId and the current UTC time. It attaches the payment to the given
        /// form, which must be an OrderForm for the cast to succeed.
        /// </summary>
        public static IPayment CreatePayment(this IOrderGroup orderGroup, IOrderForm orderForm)
        {
            var payment = new OrderPayment
            {
                ApplicationId = orderGroup.ApplicationId,
                OrderId = orderGroup.Id,
                OrderFormId = orderForm.OrderFormId,
                CustomerId = orderGroup.CustomerId,
                CustomerName = orderGroup.CustomerName,
                PaymentId = Guid.NewGuid(),
                BillingAddressId = "BillingAddress",
                StatusEnumObj = PaymentStatusEnum.Initialized,
                MetadataContentObjs = [],
                SubmittedTime = DateTime.UtcNow,
                IsSync = false
            };

            // The form's payments are replaced by a list that also holds the new payment.
            var form = (OrderForm)orderForm;
            form.PaymentEntities = form.PaymentEntities.Append(payment).ToList();

            return payment;
        }

        /// <summary>
        /// Update Sync all detail
        /// </summary>
        /// <param name="orderGroup"></param>
        /// <param name="isSync">false = Không sync</param>
        public static void UpdateSyncAllDetail(this IOrderGroup orderGroup, bool? isSync)
        {
            // Sets the same value, null included, on every form, on each form's line items and
            // payments, and on the group's addresses. Nothing is saved here.
            var orderForms = orderGroup.OrderForms;
            foreach (var orderForm in orderForms)
            {
                orderForm.IsSync = isSync;
                var lineItems = orderForm.LineItems;
                foreach (var lineItem in lineItems)
                {
                    lineItem.IsSync = isSync;
                }
                var payments = orderForm.Payments;
                foreach (var payment in payments)
                {
                    payment.IsSync = isSync;
                }
            }
            var orderAddresses = orderGroup.Addresses;
            foreach (var address in orderAddresses)
            {
                address.IsSync = isSync;
            }
        }
    }
}
