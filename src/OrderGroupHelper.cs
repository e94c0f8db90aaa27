/*
 * Prepares an incoming order group for storage by filling defaults and copying the group's
 * identifiers down to its addresses, forms, line items and payments. Missing ids are generated for
 * the group, addresses, line items and payments. Form ids are derived from the order id and form
 * type. The group is changed in place and returned.
 */
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Interfaces;

namespace GALREVAN.OrderService.Business
{
    public class OrderGroupHelper
    {
        public static OrderGroup FillMissingEntityInfo(Guid applicationId, OrderGroup orderGroup)
        {
            // The group id is settled first because every child below copies it.
            if (orderGroup.Id == Guid.Empty)
            {
                orderGroup.Id = Guid.NewGuid();
            }
            orderGroup.ApplicationId = applicationId;
            var orderId = orderGroup.Id;
            var customerId = orderGroup.CustomerId;
            var customerName = orderGroup.CustomerName;

            if (string.IsNullOrEmpty(orderGroup.BillingCurrency))
            {
                orderGroup.BillingCurrency = "VND";
            }

            if (string.IsNullOrEmpty(orderGroup.SupplierAddressId))
            {
                orderGroup.SupplierAddressId = "SupplierAddress";
            }

            if (string.IsNullOrEmpty(orderGroup.CustomerAddressId))
            {
                orderGroup.CustomerAddressId = "BillingAddress";
            }

            // Addresses get the order id, but not the application or customer fields.
            foreach (var item in orderGroup.Addresses)
            {
                item.OrderId = orderId;
                if (item.OrderAddressId == Guid.Empty)
                {
                    item.OrderAddressId = Guid.NewGuid();
                }
            }

            // Forms, line items and payments are cast with as to their concrete types before their
            // fields are set.
            var forms = orderGroup.OrderForms.Select(x => x as OrderForm).ToList();

            foreach (var orderForm in forms)
            {
                orderForm.ApplicationId = applicationId;
                orderForm.OrderId = orderId;
                // This has to run before the id is derived below, so an empty Type hashes the
                // same as "Default".
                if (string.IsNullOrEmpty(orderForm.Type))
                {
                    orderForm.Type = "Default";
                }

                // The form id is always regenerated from the order id and the form's Type,
                // overwriting any id that was sent.
                orderForm.OrderFormId = GuidUtils.GenerateGuidFromString(orderId + orderForm.Type);
                // Line items and payments below take this derived id. For order id G and an empty
                // Type, the input string is G's text followed by "Default".
                var orderFormId = orderForm.OrderFormId;

                // Empty form values inherit the group's order number and a default billing address
                // id.
                if (string.IsNullOrEmpty(orderForm.OrderNumber))
                {
                    orderForm.OrderNumber = orderGroup.OrderNumber;
                }

                if (string.IsNullOrEmpty(orderForm.BillingAddressId))
                {
                    orderForm.BillingAddressId = "BillingAddress";
                }

                var lineItems = orderForm.LineItems.Select(x => x as OrderLineItem).ToList();
                // Line item and payment ids that were sent are kept, unlike the form id. Customer
                // fields are always overwritten from the group.
                foreach (var item in lineItems)
                {
                    item.ApplicationId = applicationId;
                    item.OrderId = orderId;
                    item.OrderFormId = orderFormId;
                    item.CustomerId = customerId;
                    item.CustomerName = customerName;
                    if (item.LineItemId == Guid.Empty)
                    {
                        item.LineItemId = Guid.NewGuid();
                    }
                }
                var payments = orderForm.Payments.Select(x => x as OrderPayment).ToList();
                foreach (var payment in payments)
                {
                    payment.ApplicationId = applicationId;
                    payment.OrderId = orderId;
                    payment.OrderFormId = orderFormId;
                    payment.CustomerId = customerId;
                    payment.CustomerName = customerName;
                    if (payment.PaymentId == Guid.Empty)
                    {
                        payment.PaymentId = Guid.NewGuid();
                    }
                    // A payment without a billing address id takes the form's, which has already
                    // been defaulted above.
                    if (string.IsNullOrEmpty(payment.BillingAddressId))
                    {
                        if (!string.IsNullOrEmpty(orderForm.BillingAddressId))
                        {
                            payment.BillingAddressId = orderForm.BillingAddressId;
                        }
                        else
                        {
                            payment.BillingAddressId = "BillingAddress";
                        }
                    }
                }
            }

            return orderGroup;
        }
    }
}
