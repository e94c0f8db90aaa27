#pragma warning disable 1591

namespace UnitGenerator;

/// <summary>
/// 为单位类型指示生成的选项。
/// </summary>
[AttributeUsage(AttributeTargets.Struct, AllowMultiple = false)]
internal class UnitOfAttribute : Attribute
{
    /// <summary>
    /// 基础类型。
    /// </summary>
    public Type   Type            { get; }
    
    /// <summary>
    /// 获取或设置是算术的，但对于支持的运算符。
    /// </summary>

    public UnitArithmeticOperators ArithmeticOperators { get; set; } = UnitArithmeticOperators.All;

    /// <summary>
    /// 获取或设置生成的选项。
    /// </summary>
    public UnitGenerateOptions Options { get; }

    /// <summary>
    /// 获取或设置 ToString() 重载的自定义格式。
    /// </summary> 
    public string? ToStringFormat { get; set; }
    /// <summary>
    /// Options is fixed at construction while ArithmeticOperators and ToStringFormat stay settable
    /// as named arguments; omitting options gives UnitGenerateOptions.None.
    /// </summary>
    public UnitOfAttribute(Type type, UnitGenerateOptions options = UnitGenerateOptions.None )
    {
        Type = type;
        Options = options;
    }
}

/// <summary>
/// 为单位类型指示生成的选项。
/// </summary>
[AttributeUsage(AttributeTargets.Struct, AllowMultiple = false)]
internal class UnitOfAttribute<T> : Attribute
{
    /// <summary>
    /// 基础类型。
    /// </summary>
    public Type   Type            { get; }
    
    /// <summary>
    /// 获取或设置是算术的，但对于支持的运算符。
    /// </summary>

    public UnitArithmeticOperators ArithmeticOperators { get; set; } = UnitArithmeticOperators.All;

    /// <summary>
    /// 获取或设置生成的选项。
    /// </summary>
    public UnitGenerateOptions Options { get; }

    /// <summary>
    /// 获取或设置 ToString() 重载的自定义格式。
    /// </summary> 
    public string? ToStringFormat { get; set; }
    
    /// <summary>
    /// Generic form of the attribute: the base type comes from the type argument, so Type is always
    /// typeof(T) and cannot be passed separately.
    /// </summary>
    public UnitOfAttribute(UnitGenerateOptions options = UnitGenerateOptions.None )
    {
        Type = typeof(T);
        Options = options;
    }
}

#pragma warning restore 1591
