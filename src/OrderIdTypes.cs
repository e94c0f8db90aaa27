using UnitGenerator;

namespace GALREVAN.OrderService.Business
{
    // The ids of an order and its parts. The generator that writes their bodies is not served here,
    // so the members that the code uses are written by hand.

    [UnitOf(typeof(Guid))]
    public readonly partial struct OrderId
    {
        private readonly Guid value;
        public OrderId(Guid value) { this.value = value; }
        public Guid AsPrimitive() => value;
        public static implicit operator Guid(OrderId id) => id.value;
        public static implicit operator OrderId(Guid value) => new OrderId(value);
        public override string ToString() => value.ToString();
    }

    [UnitOf(typeof(Guid))]
    public readonly partial struct OrderFormId
    {
        private readonly Guid value;
        public OrderFormId(Guid value) { this.value = value; }
        public Guid AsPrimitive() => value;
        public static implicit operator Guid(OrderFormId id) => id.value;
        public static implicit operator OrderFormId(Guid value) => new OrderFormId(value);
        public override string ToString() => value.ToString();
    }

    [UnitOf(typeof(Guid))]
    public readonly partial struct OrderLineItemId
    {
        private readonly Guid value;
        public OrderLineItemId(Guid value) { this.value = value; }
        public Guid AsPrimitive() => value;
        public static implicit operator Guid(OrderLineItemId id) => id.value;
        public static implicit operator OrderLineItemId(Guid value) => new OrderLineItemId(value);
        public override string ToString() => value.ToString();
    }

    [UnitOf(typeof(Guid))]
    public readonly partial struct OrderAddressId
    {
        private readonly Guid value;
        public OrderAddressId(Guid value) { this.value = value; }
        public Guid AsPrimitive() => value;
        public static implicit operator Guid(OrderAddressId id) => id.value;
        public static implicit operator OrderAddressId(Guid value) => new OrderAddressId(value);
        public override string ToString() => value.ToString();
    }

    [UnitOf(typeof(Guid))]
    public readonly partial struct OrderPaymentId
    {
        private readonly Guid value;
        public OrderPaymentId(Guid value) { this.value = value; }
        public Guid AsPrimitive() => value;
        public static implicit operator Guid(OrderPaymentId id) => id.value;
        public static implicit operator OrderPaymentId(Guid value) => new OrderPaymentId(value);
        public override string ToString() => value.ToString();
    }
}
