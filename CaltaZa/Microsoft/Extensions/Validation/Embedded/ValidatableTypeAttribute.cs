namespace Microsoft.Extensions.Validation.Embedded
{
    /// <summary>
    /// 标记某个类型应当被视为“可验证”。
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class ValidatableTypeAttribute : Attribute;
}
