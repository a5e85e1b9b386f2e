using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// Compares, hashes, clones and copies models by reflection over their public instance
    /// properties. It walks the type hierarchy down to, but not including, ModelBase and
    /// GeneratedModelBase, so properties declared on those two, such as UndoEngine, never take
    /// part.
    /// </summary>
    public abstract class GeneratedModelBase : ModelBase, IGeneratedModel
    {
        #region Fields
        /// <summary>
        /// The private field used for the <see cref="UndoEngine"/> property.
        /// </summary>
        private UndoEngine _undoEngine;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneratedModelBase"/> class.
        /// </summary>
        protected GeneratedModelBase(IModel parent) : base(parent)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the undo engine to use for this undo provider.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public override UndoEngine UndoEngine
        {
            // Until SetUndoEngine assigns an engine, or after it is given null, the engine comes
            // from the base class.
            get { return _undoEngine ?? base.UndoEngine; }
        }
        #endregion

        public abstract string GetTypeMetadataName();

        #region Operators
        /// <summary>
        /// Determines whether the objects are equivalent
        /// </summary>
        public static bool operator ==(GeneratedModelBase lhs, GeneratedModelBase rhs)
        {
            // if both are the same instance, return true
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            // Ensure that both are not null
            if (ReferenceEquals(lhs, null) && ReferenceEquals(rhs, null))
            {
                return true;
            }

            // Exactly one side is null here, since two nulls were already caught above.
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
            {
                return false;
            }

            // Ensure that both of the objects are the same type
            Type lhsType = lhs.GetType();
            Type rhsType = rhs.GetType();
            // The runtime types must match exactly, so a subclass instance is never equal to a
            // base-type instance, even with identical shared values.
            if (lhsType != rhsType)
            {
                return false;
            }

            // Determine which properties we have got to compare and make sure that this is the same on
            // both types.
            List<PropertyInfo> lhsProperties = new List<PropertyInfo>(GetPropertiesFromType(lhsType));
            List<PropertyInfo> rhsProperties = new List<PropertyInfo>(GetPropertiesFromType(rhsType));
            if (lhsProperties.Count() != rhsProperties.Count())
            {
                return false;
            }

            // We iterate through the properties and compare over each one. Just as a slight optimization we
            // try and catch any obvious mistakes first before calling the Equals operator just in case the
            // operator is doing something slow
            for (int i = 0; i < lhsProperties.Count; i++)
            {
                // Both types are the same, so both lists hold the same properties in the same
                // order, and index i names the same property on each side.
                object lhsValue = lhsProperties[i].GetValue(lhs);
                object rhsValue = rhsProperties[i].GetValue(rhs);

                if (ReferenceEquals(lhsValue, null) && ReferenceEquals(rhsValue, null))
                {
                    continue;
                }

                // Values are compared with their own Equals, so a reference-type value without an
                // Equals override matches only the same instance.
                if (ReferenceEquals(lhsValue, null) || ReferenceEquals(rhsValue, null) || !lhsValue.Equals(rhsValue))
                {
                    return false;
                }
            }

            // If we made it this far we are considering them to be equal
            return true;
        }

        /// <summary>
        /// Determines whether the objects are not equivalent
        /// </summary>
        public static bool operator !=(GeneratedModelBase lhs, GeneratedModelBase rhs)
        {
            // ReSharper disable once ConvertIfStatementToReturnStatement
            if (lhs == rhs)
            {
                return false;
            }

            return true;
        }
        #endregion // Operators

        #region Static Methods
        /// <summary>
        /// A simple method that looks like it's nesting getting all of the properties into a single collection so that
        /// it's easier to iterate over it.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetPropertiesFromType(Type objectType)
        {
            IEnumerable<string> propertyNames = GetPropertyNamesFromType(objectType);
            foreach (string propertyName in propertyNames)
            {
                // Each name is looked up again on objectType, so a property overridden at several
                // levels yields one PropertyInfo rather than one per declaring type.
                yield return objectType.GetProperty(propertyName);
            }
        }

        private static IEnumerable<string> GetPropertyNamesFromType(Type objectType)
        {
            HashSet<string> propertyNames = new HashSet<string>();
            // Recursion stops at the model base classes, or at the top of the hierarchy for types
            // that do not derive from them.
            if (objectType == null || ReferenceEquals(objectType, typeof(ModelBase)) ||
                ReferenceEquals(objectType, typeof(GeneratedModelBase)))
            {
                return propertyNames;
            }

            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
            // Base-type names are added before the names declared on this type, and the set drops
            // names that overrides redeclare.
            propertyNames.UnionWith(GetPropertyNamesFromType(objectType.BaseType));
            propertyNames.UnionWith(objectType.GetProperties(flags).Select(p => p.Name));
            return propertyNames;
        }
        #endregion // Static Method

        #region Model
        public virtual void ResetOverride()
        {
        }

        /// <summary>
        /// By default this will do nothing so subclasses should override this if they want custom shared behavior for validating
        /// prior to a build and call base.ValidatePreBuild first there.
        /// </summary>
        public virtual void ValidatePreBuild(bool recursive)
        {
        }
        #endregion // Model

        #region IGeneratedModel Methods
        /// <summary>
        /// Clone the generated model
        /// </summary>
        /// <returns>A new instance of the object cloned with the same property values</returns>
        public override object DeepClone()
        {
            Type genericObjectType = this.GetType();
            GeneratedModelBase source = this;

            // The concrete type needs a public parameterless constructor, otherwise this throws
            // before anything is copied.
            Object clone = Activator.CreateInstance(genericObjectType) as GeneratedModelBase;
            // Every property goes through CloneProperty, collections included. A collection with a
            // setter is replaced by its Clone result, and one without a setter stays as the
            // constructor made it.
            IEnumerable<PropertyInfo> properties = GetPropertiesFromType(genericObjectType);
            this.CloneProperties(properties, this, clone as GeneratedModelBase);
            (clone as GeneratedModelBase).ChangeParent(source.Parent);
            // The clone is given the source's parent.
            return clone;
        }

        /// <summary>
        /// Copies another objects properties into this object
        /// </summary>
        /// <param name="source">The source object with all of the data in it</param>
        public void Copy(IGeneratedModel source)
        {
            DeepCopyFrom(source);
        }

        /// <summary>
        /// Copies another objects properties into this object
        /// </summary>
        /// <param name="source">The source object with all of the data in it</param>
        public void DeepCopyFrom(IGeneratedModel source)
        {
            // All property writes below form one undo step. The using block disposes the batch
            // even when a copy throws partway through.
            using (UndoRedoBatch undoRedoBatch = new UndoRedoBatch(this.UndoEngine))
            {
                GeneratedModelBase dest = this;
                Type genericObjectType = GetType();
                Type genericSourceType = source.GetType();
                IEnumerable<PropertyInfo> destProperties = GetPropertiesFromType(genericObjectType);
                IEnumerable<PropertyInfo> sourceProperties = GetPropertiesFromType(genericSourceType);
                PropertyComparer comparer = new PropertyComparer();
                // Properties are matched by metadata token, so source and destination may be
                // different types. Only properties inherited from the same declaration are copied,
                // and one declared separately on each side is skipped even when the names match.
                List<PropertyInfo> propertiesToClone = destProperties.Intersect(sourceProperties, comparer).ToList();
                foreach (PropertyInfo propInfo in propertiesToClone)
                {
                    // Collections and dictionaries are updated in place, so the destination keeps
                    // its own instances and both sides must hold non-null values there.
                    if (propInfo.PropertyType.IsEnumerableType())
                    {
                        if (propInfo.PropertyType.IsDictionaryType())
                        {
                            this.CopyDictionary(propInfo, source, dest);
                        }
                        else
                        {
                            this.CopyEnumerable(propInfo, source, dest);
                        }
                    }
                    else
                    {
                        this.CloneProperty(propInfo, source, dest);
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the specified object is an equivalent model.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Anything that is not an IModel is never equal.
            return obj is IModel && Equals((IModel)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance based on the public properties declared on its type.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            // The multiply-add may wrap around instead of throwing in a checked build. With two
            // properties hashing to 5 and 7, the result is (17 * 23 + 5) * 23 + 7 = 9115.
            unchecked
            {
                int hash = 17;
                int multiplier = 23;

                Type objectType = GetType();
                // Only properties declared on the runtime type itself are hashed, which is a
                // subset of what == compares, so equal objects still get equal hashes. A type that
                // declares no properties of its own always hashes to 17.
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;

                foreach (PropertyInfo propInfo in objectType.GetProperties(flags))
                {
                    object value = propInfo.GetValue(this);
                    int hashCode = value == null ? 0 : value.GetHashCode();
                    hash = hash * multiplier + hashCode;
                }

                return hash;
            }
        }

        /// <summary>
        /// Passing null makes UndoEngine fall back to the base class again. Child models receive
        /// the engine, and those deriving from this class repeat the walk for their own children.
        /// Other values that provide an undo container are pointed at this object instead, and one
        /// value can receive both calls.
        /// </summary>
        public void SetUndoEngine(UndoEngine undoEngine)
        {
            _undoEngine = undoEngine;

            IEnumerable<PropertyInfo> properties = GetPropertiesFromType(GetType());
            foreach (PropertyInfo property in properties)
            {
                object value = property.GetValue(this);

                IGeneratedModel genericModel = value as IGeneratedModel;
                if (genericModel != null)
                {
                    genericModel.SetUndoEngine(undoEngine);
                }

                IUndoEngineContainerProvider undoProvider = (value as IUndoEngineContainerProvider);
                if (undoProvider != null)
                {
                    undoProvider.SetUndoEngineProvider(this);
                }
            }
        }
        #endregion // IGeneratedModel Methods

        #region IModelBase overridden methods
        protected override bool EqualsCore(IModel other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            if (GetType() != other.GetType())
            {
                return false;
            }
            if (!(other is IGeneratedModel))
            {
                return false;
            }

            // The runtime types match, so the cast cannot give null and == compares property by
            // property.
            return this == (other as GeneratedModelBase);
        }
        #endregion // IModelBase overridden methods

        #region Cloning Methods
        /// <summary>
        /// Clones a property based on a source and destination object value
        /// </summary>
        private void CloneProperties(IEnumerable<PropertyInfo> properties, IGeneratedModel source, IGeneratedModel dest)
        {
            foreach (PropertyInfo prop in properties)
            {
                this.CloneProperty(prop, source, dest);
            }
        }

        /// <summary>
        /// Clones a property based on a source and destination object value
        /// </summary>
        private void CloneProperty(PropertyInfo property, IGeneratedModel source, IGeneratedModel dest)
        {
            // Non-public setters count, so properties with a private setter are still copied.
            if (property.GetSetMethod(true) == null)
            {
                return; // Skip read only properties.
            }

            Object sourceObject = property.GetValue(source);
            object destObject = property.GetValue(dest);

            // Null, value types and strings are assigned directly, and a struct is copied by
            // value.
            if (sourceObject == null || property.PropertyType.IsValueType || property.PropertyType == typeof(string))
            {
                property.SetValue(dest, sourceObject);
                return; // do not perform the rest to clone
            }

            ICloneable clonedPropertyValue = sourceObject as ICloneable;
            // An existing bit array is filled in place rather than replaced. When the destination
            // has none, the value goes through the ICloneable path below.
            if (property.PropertyType == typeof(ModelBitArray) && destObject != null)
            {
                ModelBitArray sourceBitArray = sourceObject as ModelBitArray;
                ModelBitArray destBitArray = destObject as ModelBitArray;
                destBitArray.Copy(sourceBitArray);
                return;
            }

            if (clonedPropertyValue != null)
            {
                property.SetValue(dest, clonedPropertyValue.Clone());
                return;
            }

            // Properties copied before this one keep their new values when this throws.
            throw new NotSupportedException(
                $"Type {property.PropertyType.Name} is not ICloneable. Clone is not supported on this type");
        }

        private void CopyEnumerable(PropertyInfo property, IGeneratedModel source, IGeneratedModel dest)
        {
            // A value that is not an IModelCollection is treated the same as null and throws.
            IModelCollection sourceArray = property.GetValue(source) as IModelCollection;
            IModelCollection destArray = property.GetValue(dest) as IModelCollection;
            if (sourceArray == null)
            {
                throw new ArgumentNullException(property.Name + " is null on source object");
            }

            if (destArray == null)
            {
                throw new ArgumentNullException(property.Name + " is null on destination object");
            }

            Type genericArg = property.PropertyType.GetEnumerableParameterType();
            bool isGeneratedModel = genericArg.GetInterface("IGeneratedModel") != null;
            bool containsEnumerableParameterType = genericArg.IsEnumerableType() || genericArg.IsDictionaryType();
            // This check runs before the collection is touched, so the collection is left
            // unchanged when it throws.
            if (containsEnumerableParameterType)
            {
                throw new NotImplementedException("Calling DeepCopy on a nested arrays is not yet supported");
            }

            // If the source is smaller, just remove the rest
            if (destArray.Count > sourceArray.Count)
            {
                // Trimming first keeps every later index within range. With 3 source items and 5
                // destination items, this removes indices 3 and 4.
                destArray.RemoveRange(sourceArray.Count, (destArray.Count - sourceArray.Count));
            }

            // copy objects across from source
            for (int i = 0; i < sourceArray.Count; i++)
            {
                object sourceObject = sourceArray.ElementAt(i);
                IGeneratedModel genericGeneratedModelSource = sourceObject as IGeneratedModel;

                if (i >= destArray.Count)
                {
                    // Null source items past the end are not appended, so later items move down.
                    // Copying source [a, null, b] into an empty destination gives two items, at
                    // indices 0 and 1.
                    if (sourceObject != null)
                    {
                        object sourceClone = genericGeneratedModelSource == null ? null : genericGeneratedModelSource.Clone();
                        if (sourceClone != null && isGeneratedModel)
                        {
                            (sourceClone as IGeneratedModel).ChangeParent(dest);
                            // A clone is used only when the declared element type implements
                            // IGeneratedModel. Otherwise the source item itself is shared.
                            destArray.Add(sourceClone);
                        }
                        else
                        {
                            destArray.Add(sourceObject);
                        }
                    }
                }
                else
                {
                    object destObject = destArray.ElementAt(i);
                    IGeneratedModel genericGeneratedDest = destObject as IGeneratedModel;
                    if (sourceObject == null)
                    {
                        destArray.SetElementAt(i, null);
                    }
                    else if (destObject?.GetType() == sourceObject?.GetType() && genericGeneratedDest != null && genericGeneratedModelSource != null)
                    {
                        // An existing model of the same runtime type is updated in place, keeping
                        // the destination's instance.
                        genericGeneratedDest.DeepCopyFrom(genericGeneratedModelSource);
                    }
                    else
                    {
                        object sourceClone = genericGeneratedModelSource == null ? null : genericGeneratedModelSource.Clone();
                        if (sourceClone != null && isGeneratedModel)
                        {
                            (sourceClone as IGeneratedModel).ChangeParent(dest);
                            destArray.SetElementAt(i, sourceClone);
                        }
                        else
                        {
                            // Non-model values are written only when they differ, so an equal item
                            // is left as it is.
                            bool equal = object.ReferenceEquals(destObject, sourceObject) || (!object.ReferenceEquals(destObject, null) && destObject.Equals(sourceObject));
                            if (!equal)
                            {
                                destArray.SetElementAt(i, sourceObject);
                            }
                        }
                    }
                }
            }
        }

        private void CopyDictionary(PropertyInfo property, IGeneratedModel source, IGeneratedModel dest)
        {
            IDictionary sourceDictionary = property.GetValue(source) as IDictionary;
            IDictionary destDictionary = property.GetValue(dest) as IDictionary;
            if (sourceDictionary == null)
            {
                throw new ArgumentNullException(property.Name + " is null on source object");
            }

            if (destDictionary == null)
            {
                throw new ArgumentNullException(property.Name + " is null on destination object");
            }

            Type keyGenericArg;
            Type valueGenericArg;
            property.PropertyType.GetDictionaryParametersType(out keyGenericArg, out valueGenericArg);
            bool isGeneratedModel = valueGenericArg.GetInterface("IGeneratedModel") != null;
            if (valueGenericArg.IsEnumerableType() || valueGenericArg.IsDictionaryType())
            {
                throw new NotImplementedException("Calling DeepCopy on a nested dictionaries is not yet supported");
            }

            // Remove the keys that are not in the source
            object[] destObjectKeys = new object[destDictionary.Keys.Count];
            // Keys are copied out first because removing from the dictionary while enumerating its
            // Keys would invalidate the enumerator.
            destDictionary.Keys.CopyTo(destObjectKeys, 0);
            foreach (object key in destObjectKeys)
            {
                if (!sourceDictionary.Contains(key))
                {
                    destDictionary.Remove(key);
                }
            }

            // copy objects across from source
            IDictionaryEnumerator sourceItemEnumerator = sourceDictionary.GetEnumerator();
            while (sourceItemEnumerator.MoveNext())
            {
                object key = sourceItemEnumerator.Entry.Key;
                object sourceObject = sourceItemEnumerator.Entry.Value;
                IGeneratedModel genericGeneratedModelSource = sourceObject as IGeneratedModel;
                if (destDictionary.Contains(key))
                {
                    if (sourceObject == null)
                    {
                        destDictionary[key] = null;
                    }
                    else
                    {
                        object destObject = destDictionary[key];
                        IGeneratedModel genericGeneratedDest = destObject as IGeneratedModel;
                        if (destObject?.GetType() == sourceObject?.GetType() && genericGeneratedDest != null &&
                            genericGeneratedModelSource != null)
                        {
                            // When both are models of the same runtime type, the destination
                            // instance is kept and updated in place.
                            genericGeneratedDest.DeepCopyFrom(genericGeneratedModelSource);
                        }
                        else
                        {
                            object sourceClone = genericGeneratedModelSource?.Clone();
                            if (sourceClone != null && isGeneratedModel)
                            {
                                IGeneratedModel genericGeneratedSourceClone = sourceClone as IGeneratedModel;
                                genericGeneratedSourceClone.ChangeParent(dest);
                                destDictionary[key] = genericGeneratedSourceClone;
                            }
                            else
                            {
                                destDictionary[key] = sourceObject;
                            }
                        }
                    }
                }
                else
                {
                    object sourceClone = genericGeneratedModelSource?.Clone();
                    if (sourceClone != null && isGeneratedModel)
                    {
                        IGeneratedModel genericGeneratedSourceClone = sourceClone as IGeneratedModel;
                        genericGeneratedSourceClone.ChangeParent(dest);
                        destDictionary.Add(key, genericGeneratedSourceClone);
                    }
                    else
                    {
                        // New keys are added even when the value is null, unlike null items past
                        // the end of a list.
                        destDictionary.Add(key, sourceObject);
                    }
                }
            }
        }
        #endregion // Cloning Methods

        #region PropertyComparer
        /// <summary>
        /// A simple class that provides a means to compare property objects.
        /// </summary>
        private class PropertyComparer : IEqualityComparer<PropertyInfo>
        {
            /// <summary>
            /// Comparing tokens makes the same inherited property equal when it is obtained through
            /// two different types. Two such PropertyInfo objects differ in their reflected type.
            /// </summary>
            public bool Equals(PropertyInfo a, PropertyInfo b)
            {
                return a.MetadataToken == b.MetadataToken;
            }

            public int GetHashCode(PropertyInfo obj)
            {
                return obj.MetadataToken.GetHashCode();
            }
        }
        #endregion // PropertyComparer
    }
} // LORVIVIO.Editor.Model namespace
