/*
 * Field-only, single-use attribute naming a base Platform value. The value is kept in a readonly
 * field behind a getter-only property, so it cannot change after construction.
 */
using System;

namespace LORVIVIO.Platform.Attributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class SparsePlatformAttribute : Attribute
    {
        private readonly Platform _basePlatform;

        public SparsePlatformAttribute(Platform basePlatform)
        {
            this._basePlatform = basePlatform;
        }

        public Platform BasePlatform
        {
            get
            {
                return this._basePlatform;
            }
        }
    }
}
