using System.ComponentModel.DataAnnotations;

namespace GALREVAN.OrderService.Business.Models
{
    /// <summary>
    /// Holds a payment method id and name, the name capped at 200 characters.
    /// </summary>
    public class OrderPaymentProcessModel
    {
        public Guid PaymentMethodId { get; set; }
        [MaxLength(200)]
        public string PaymentMethodName { get; set; }
    }
}
