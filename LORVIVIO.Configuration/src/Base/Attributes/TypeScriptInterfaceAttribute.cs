using System;

namespace LORVIVIO.Base.Attributes
{
    /// <summary>
    /// Marks an interface whose shape is mirrored by a TypeScript interface for the web
    /// front-ends.  Marker only; it carries no data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, Inherited = false)]
    internal sealed class TypeScriptInterfaceAttribute : Attribute
    {
    } // TypeScriptInterfaceAttribute
} // LORVIVIO.Base.Attributes namespace
