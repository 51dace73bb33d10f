using UnityEngine;

/// <summary>
/// Marks static methods as targets for native callbacks; the type names the callback delegate.
/// </summary>
public sealed class MonoPInvokeCallbackAttribute : System.Attribute
{
    // type (optional): Specifies the .Net type of the native callback target.
    public MonoPInvokeCallbackAttribute(System.Type type) {}
}
