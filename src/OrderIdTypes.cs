using UnitGenerator;

namespace GALREVAN.OrderService.Business
{
    // The ids of an order and its parts. The generator that writes their bodies is not served here,
    // so the members that the code uses are written by hand.

    [UnitOf(typeof(Guid))]
    public readonly partial struct OrderId : IEquatable<OrderId>
    {
        private readonly Guid value;
        public OrderId(Guid value) { this.value = value; }
        public Guid AsPrimitive() => value;
        public static implicit operator Guid(OrderId id) => id.value;
        public static implicit operator OrderId(Guid value) => new OrderId(value);
        public bool Equals(OrderId other) => value.Equals(other.value);
        public override bool Equals(object obj) => obj is OrderId other && Equals(other);
        public override int GetHashCode() => value.GetHashCode();
        public static bool operator ==(OrderId x, OrderId y) => x.Equals(y);
        public static bool operator !=(OrderId x, OrderId y) => !x.Equals(y);
        public override string ToString() => value.ToString();
    }

    [UnitOf(typeof(Guid))]
    public readonly partial struct OrderFormId : IEquatable<OrderFormId>
    {
        private readonly Guid value;
        public OrderFormId(Guid value) { this.value = value; }
        public Guid AsPrimitive() => value;
        public static implicit operator Guid(OrderFormId id) => id.value;
        public static implicit operator OrderFormId(Guid value) => new OrderFormId(value);
        public bool Equals(OrderFormId other) => value.Equals(other.value);
        public override bool Equals(object obj) => obj is OrderFormId other && Equals(other);
        public override int GetHashCode() => value.GetHashCode();
        public static bool operator ==(OrderFormId x, OrderFormId y) => x.Equals(y);
        public static bool operator !=(OrderFormId x, OrderFormId y) => !x.Equals(y);
        public override string ToString() => value.ToString();
    }

    [UnitOf(typeof(Guid))]
    public readonly partial struct OrderLineItemId : IEquatable<OrderLineItemId>
    {
        private readonly Guid value;
        public OrderLineItemId(Guid value) { this.value = value; }
        public Guid AsPrimitive() => value;
        public static implicit operator Guid(OrderLineItemId id) => id.value;
        public static implicit operator OrderLineItemId(Guid value) => new OrderLineItemId(value);
        public bool Equals(OrderLineItemId other) => value.Equals(other.value);
        public override bool Equals(object obj) => obj is OrderLineItemId other && Equals(other);
        public override int GetHashCode() => value.GetHashCode();
        public static bool operator ==(OrderLineItemId x, OrderLineItemId y) => x.Equals(y);
        public static bool operator !=(OrderLineItemId x, OrderLineItemId y) => !x.Equals(y);
        public override string ToString() => value.ToString();
    }

    [UnitOf(typeof(Guid))]
    public readonly partial struct OrderAddressId : IEquatable<OrderAddressId>
    {
        private readonly Guid value;
        public OrderAddressId(Guid value) { this.value = value; }
        public Guid AsPrimitive() => value;
        public static implicit operator Guid(OrderAddressId id) => id.value;
        public static implicit operator OrderAddressId(Guid value) => new OrderAddressId(value);
        public bool Equals(OrderAddressId other) => value.Equals(other.value);
        public override bool Equals(object obj) => obj is OrderAddressId other && Equals(other);
        public override int GetHashCode() => value.GetHashCode();
        public static bool operator ==(OrderAddressId x, OrderAddressId y) => x.Equals(y);
        public static bool operator !=(OrderAddressId x, OrderAddressId y) => !x.Equals(y);
        public override string ToString() => value.ToString();
    }

    [UnitOf(typeof(Guid))]
    public readonly partial struct OrderPaymentId : IEquatable<OrderPaymentId>
    {
        private readonly Guid value;
        public OrderPaymentId(Guid value) { this.value = value; }
        public Guid AsPrimitive() => value;
        public static implicit operator Guid(OrderPaymentId id) => id.value;
        public static implicit operator OrderPaymentId(Guid value) => new OrderPaymentId(value);
        public bool Equals(OrderPaymentId other) => value.Equals(other.value);
        public override bool Equals(object obj) => obj is OrderPaymentId other && Equals(other);
        public override int GetHashCode() => value.GetHashCode();
        public static bool operator ==(OrderPaymentId x, OrderPaymentId y) => x.Equals(y);
        public static bool operator !=(OrderPaymentId x, OrderPaymentId y) => !x.Equals(y);
        public override string ToString() => value.ToString();
    }
}
