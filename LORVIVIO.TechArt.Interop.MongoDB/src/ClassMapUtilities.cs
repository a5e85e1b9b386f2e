using System;
using System.Linq.Expressions;
using System.Reflection;

using MongoDB.Bson.Serialization;

namespace LORVIVIO.TechArt.Interop.MongoDB
{
    public static class ClassMapUtilities
    {
        #region Public Methods
        /// <summary>
        /// Builds an auto-mapped class map. Any property Xyz whose type declares a public
        /// parameterless bool method XyzInDefaultState is skipped during serialization when that
        /// method returns true.
        /// </summary>
        public static BsonClassMap Create(Type targetType)
        {
            // Only look at concrete class objects, not .NET core objects.
            if (!targetType.IsClass || targetType.ContainsGenericParameters)
            {
                // Returns null for value types, interfaces and open generic types; callers must
                // handle null.
                return null;
            }

            BsonClassMap classMap = (Activator.CreateInstance(typeof(BsonClassMap<>).MakeGenericType(targetType)) as BsonClassMap);
            classMap.AutoMap();

            foreach (MemberInfo propertyInfo in targetType.GetMembers())
            {
                // Only look at properties, ignore any ones defined on derived classes
                if (propertyInfo.MemberType != MemberTypes.Property || propertyInfo.DeclaringType != targetType)
                {
                    continue;
                }

                // Try and find anyone called 'XYZInDefaultState'
                String propertyShouldSerializeName = $"{propertyInfo.Name}InDefaultState";
                MethodInfo method = targetType.GetMethod(propertyShouldSerializeName, Type.EmptyTypes);
                if (method == null || !method.IsPublic || method.ReturnType != typeof(bool))
                {
                    continue;
                }

                // We have a 'XYZInDefaultState' map it so if it returns true we ignore it
                ParameterExpression param = Expression.Parameter(typeof(object));
                // Builds (object o) => !((T)o).XyzInDefaultState(), compiled once so it runs
                // without reflection on every serialize.
                Expression<Func<object, bool>> lambda = Expression.Lambda<Func<object, bool>>(
                    Expression.Not(
                        Expression.Call(
                            Expression.Convert(param, targetType),
                            method)),
                    param);
                classMap.MapMember(propertyInfo).SetShouldSerializeMethod(lambda.Compile());
            }

            return classMap;
        }
        #endregion // Public Methods
    }
} // LORVIVIO.TechArt.Interop.MongoDB namespace
