using System;

namespace LORVIVIO.TechArt.UI
{
    /// <summary>
    /// Marks a member that is exempt from the naming and usage rules that code analysis enforces
    /// on view-model members (it is called from bindings or by name).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class NoEnforcementAttribute : Attribute
    {
    }
}
