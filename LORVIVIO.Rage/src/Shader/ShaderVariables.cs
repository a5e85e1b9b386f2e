using System;
using System.Collections.Generic;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Rage.Shader
{
    /// <summary>
    /// A shader's variables, in file order, and the type names of the shader variable file.
    /// </summary>
    public class ShaderVariables
    {
        #region Properties
        public List<IShaderVariable> Variables { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public ShaderVariables()
        {
            this.Variables = new List<IShaderVariable>();
        }
        #endregion // Constructor(s)

        #region Static Functions
        private static readonly String[] VarTypeNames = { "texture", "float", "Vector2", "Vector3", "Vector4" };

        /// <summary>
        /// Name the type is written under.
        /// </summary>
        public static String GetVarTypeName(VarType type)
        {
            return (VarTypeNames[(int)type]);
        }

        /// <summary>
        /// A variable of the type written under typeName, with a default value; null for an
        /// unknown type name.
        /// </summary>
        public static IShaderVariable CreateVariable(String name, String typeName)
        {
            int index = Array.IndexOf(VarTypeNames, typeName);
            if (index < 0)
                return (null);
            VarType type = (VarType)index;
            switch (type)
            {
                case VarType.TEXTUREMAP:
                    return (new TextureVariable(name, type, String.Empty));
                case VarType.NUMBER:
                    return (new FloatVariable(name, type, 0.0f));
                case VarType.VECTOR2:
                    return (new Vector2Variable(name, type, new Vector2f()));
                case VarType.VECTOR3:
                    return (new Vector3Variable(name, type, new Vector3f()));
                default:
                    return (new Vector4Variable(name, type, new Vector4f()));
            }
        }
        #endregion // Static Functions
    } // ShaderVariables
} // LORVIVIO.Rage.Shader
