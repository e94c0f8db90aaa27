namespace UnitGenerator;
#nullable enable
#pragma warning disable CS0282 // There is no defined ordering between fields in multiple declarations of partial struct

using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// Options are bit flags and are meant to be combined with bitwise OR. Each member is a distinct
/// power of two, so new members need a new unused bit. For example, ParseMethod | Comparable = 2 |
/// 32 = 34.
/// </summary>
[Flags]
internal enum UnitGenerateOptions
{
    /// <summary>
    /// No generated features.
    /// </summary>
    None = 0,

    /// <summary>
    /// implicit operator to underlying numeric type.
    /// </summary>
    ImplicitOperator = 1,
    /// <summary>
    /// Parse(string), TryParse(string, out self).
    /// </summary>
    ParseMethod = 2,
    /// <summary>
    /// T.MinValue, T.MaxValue.
    /// </summary>
    MinMaxMethod = 4,
    /// <summary>
    /// operator + : (T, T) -> T.
    /// operator - : (T, T) -> T.
    /// </summary>
    ArithmeticOperator = 8,
    /// <summary>
    /// operator + : (T, underlyingValue) -> T.
    /// operator - : (T, underlyingValue) -> T.
    /// </summary>
    ValueArithmeticOperator = 16,
    /// <summary>
    /// CompareTo(T)
    /// CompareTo(object)
    /// operator comparison with T.
    /// </summary>
    Comparable = 32,
    /// <summary>
    /// IUnitOfValidate support.
    /// </summary>
    /// <seealso cref="IUnitOfValidate"/>
    /// <seealso cref="UnitValidationResult"/>
    Validate = 64,
    /// <summary>
    /// JsonConverter, MessagePackFormatter, DapperTypeHandler and EntityFrameworkValueConverter
    /// each name a serializer or data access integration for the value type.
    /// </summary>
    JsonConverter = 128,
    MessagePackFormatter = 256,
    DapperTypeHandler = 512,
    EntityFrameworkValueConverter = 1024,

    /// <summary>Create Comparable features, but ignore comparison operator.</summary>
    WithoutComparisonOperator = 2048,
    /// <summary>
    /// Works together with JsonConverter so the value type can also serve as a JSON dictionary key.
    /// </summary>
    JsonConverterDictionaryKeySupport = 4096,

    /// <summary>
    /// Normalize method.
    /// </summary>
    Normalize = 8192,
}

// Numeric Operators
[Flags]
internal enum UnitArithmeticOperators
{
    /// <summary>
    /// operator +(T x, T y) : T
    /// </summary>
    Addition = 1 << 0,
    /// <summary>
    /// operator -(T x, T y) : T
    /// </summary>
    Subtraction = 1 << 1,
    /// <summary>
    /// operator *(T x, T y) : T
    /// </summary>
    Multiply = 1 << 2,
    /// <summary>
    /// operator /(T x, T y) : T
    /// </summary>
    Division = 1 << 3,
    /// <summary>
    /// operator ++(T x) : T
    /// </summary>
    Increment = 1 << 4,
    /// <summary>
    /// operator --(T x) : T
    /// </summary>
    Decrement = 1 << 5,
    /// <summary>
    /// Union of all six operator bits: 1 + 2 + 4 + 8 + 16 + 32 = 63.
    /// </summary>
    All = Addition | Subtraction | Multiply | Division | Increment | Decrement,
}
