/*
 * Declares the attribute type that C# extension methods are marked with, in its standard
 * namespace.
 */
namespace System.Runtime.CompilerServices
{
    public class ExtensionAttribute : Attribute
    {
        public ExtensionAttribute()
        {
        }
    }
}
