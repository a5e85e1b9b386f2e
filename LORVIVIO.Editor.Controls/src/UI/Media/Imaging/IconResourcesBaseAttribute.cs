/*
 * Base for attributes placed on fields, at most one per field and not inherited. Each subclass
 * says whether theme colour inversion is allowed and builds an IconResourceGroup from a given
 * assembly.
 */
using System;
using System.Reflection;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public abstract class IconResourcesBaseAttribute : Attribute
    {
        #region Properties

        public abstract bool AllowThemeInversion { get; }

        #endregion Properties

        #region Methods

        public abstract IconResourceGroup CreateResourceGroup(Assembly assembly);

        #endregion Methods
    }
}
