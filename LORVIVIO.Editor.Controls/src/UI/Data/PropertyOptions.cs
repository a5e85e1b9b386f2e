using System;
using System.Windows;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Defines a collection of bit flag properties, that represent the different ways of using a
    /// dependency property (usually just by simple passing the values into the normal
    /// property changed delegate constructors.
    /// </summary>
    [Flags]
    public enum PropertyOptions
    {
        /// <summary>
        /// Specifies that no options can be specified..
        /// </summary>
        None = 0x00,

        /// <summary>
        /// Specifies that this dependency property should inherit its value from its parent.
        /// From the properties point of view the inheritable flag indicates that a dependency
        /// property should be inherited by child elements if the property is not explicitly set.
        /// </summary>
        Inheritable = 1 << 5,

        /// <summary>
        /// Specifies that this dependency property should force re-measure of external UI
        /// elements.
        /// </summary>
        AffectsMeasure = 1 << 0,

        /// <summary>
        /// Specifies that this dependency property should force re-arrangement of external UI
        /// elements.
        /// </summary>
        AffectsArrange = 1 << 1,

        /// <summary>
        /// Specifies that this dependency property should force re-measure of parent UI elements.
        /// </summary>
        AffectsParentMeasure = 1 << 2,

        /// <summary>
        /// Specifies that this dependency property should force re-arrangement of parent UI
        /// elements.
        /// </summary>
        AffectsParentArrange = 1 << 3,

        /// <summary>
        /// Specifies that this dependency property should force re-measure or re-arrangement of
        /// parent UI elements.
        /// </summary>
        AffectsParentAll = AffectsParentMeasure | AffectsParentArrange,

        /// <summary>
        /// Specifies that this dependency property affects rendering. For example, changing a
        /// brush is relevant to re-rendering of a target element.
        /// </summary>
        AffectsRender = 1 << 4,

        /// <summary>
        /// Specifies that this dependency property should be two-way by default.
        /// </summary>
        BindsTwoWayByDefault = 1 << 8,

        /// <summary>
        /// Indicates that this dependency property is not data bindable.
        /// </summary>
        NotDataBindable = 1 << 7,

        /// <summary>
        /// Specifies that this dependency property should be read-only.
        /// </summary>
        ReadOnly = 1 << 12,

        /// <summary>
        /// Specifies that this dependency property should be attached.
        /// </summary>
        Attached = 1 << 13
    } // LORVIVIO.Editor.UI.Data.PropertyOptions {Enum}
} // LORVIVIO.Editor.UI.Data
