/*
 * Wraps one native config data node. Each constructor allocates a fixed-size native block and
 * constructs data in it, either empty or from an existing native node, and Dispose destroys and
 * frees that block. Type queries translate the native type code into the managed DataType enum.
 * The nested enumerator walks children by index through ChildCount and the indexer, so the object
 * works in foreach.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using configParser;

namespace LORVIVIO.Base.ConfigParser
{
    public partial class ConfigModelData : IEnumerable, IDisposable
    {
        /// <summary>
        /// These numbers are fixed here; GetDataType maps by name against the native enum rather
        /// than by casting, so they need not match the native codes.
        /// </summary>
        public enum DataType
        {
            String = 0x00000002,
            Empty = 0x00000000,
            Double = 0x00000004,
            Integer = 0x00000003,
            Boolean = 0x00000001,
        }

        private unsafe configParser.ConfigModelData* m_pData;

        /// <summary>
        /// The wrapper owns only the block it allocates; native_data is passed to
        /// ConstructModelData and is never freed by this class.
        /// </summary>
        public unsafe ConfigModelData(configParser.ConfigModelData* native_data)
        {
            m_pData = null;

            configParser.ConfigModelData* ptr = (configParser.ConfigModelData*)Module1.AllocateMemory(48ul);
            bool constructed = false;
            configParser.ConfigModelData* data;
            try
            {
                // If allocation returns null, no construction runs and m_pData stays null, and
                // later queries pass that null on to Module1.
                if (ptr != null)
                {
                    data = Module1.ConstructModelData(ptr, native_data);
                }
                else
                {
                    data = null;
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    Module1.FreeMemory(ptr);
                }
            }
            m_pData = data;
        }


        public unsafe ConfigModelData()
        {
            m_pData = null;

            configParser.ConfigModelData* ptr = (configParser.ConfigModelData*)Module1.AllocateMemory(48ul);
            bool constructed = false;
            configParser.ConfigModelData* data;
            try
            {
                if (ptr != null)
                {
                    data = Module1.ConstructModelData(ptr);
                }
                else
                {
                    data = null;
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    Module1.FreeMemory(ptr);
                }
            }
            m_pData = data;
        }


        /// <summary>
        /// Destroys and then frees the native node, then nulls the field so a second Dispose does
        /// nothing.
        /// </summary>
        private unsafe void dispose_Unmanaged()
        {
            configParser.ConfigModelData* ptr = m_pData;
            if (ptr != null)
            {
                Module1.DisposeModelData(ptr);
                Module1.FreeMemory(ptr);
            }
            m_pData = null;
        }

        /// <summary>
        /// Native Empty and any code not listed fall through to Empty, so the result is always one
        /// of the five managed values.
        /// </summary>
        public unsafe ConfigModelData.DataType GetDataType()
        {
            configParser.ConfigModelData.etDataType dataType = Module1.GetModelDataType(m_pData);
            if (dataType == configParser.ConfigModelData.etDataType.Boolean)
            {
                return global::LORVIVIO.Base.ConfigParser.ConfigModelData.DataType.Boolean;
            }
            if (dataType == configParser.ConfigModelData.etDataType.String)
            {
                return global::LORVIVIO.Base.ConfigParser.ConfigModelData.DataType.String;
            }
            if (dataType == configParser.ConfigModelData.etDataType.Integer)
            {
                return global::LORVIVIO.Base.ConfigParser.ConfigModelData.DataType.Integer;
            }
            if (dataType == configParser.ConfigModelData.etDataType.Double)
            {
                return global::LORVIVIO.Base.ConfigParser.ConfigModelData.DataType.Double;
            }
            return global::LORVIVIO.Base.ConfigParser.ConfigModelData.DataType.Empty;
        }


        /// <summary>
        /// True exactly when GetDataType would return Empty, computed from a second native type
        /// lookup.
        /// </summary>
        public unsafe bool IsEmpty()
        {
            configParser.ConfigModelData.etDataType dataType = Module1.GetModelDataType(m_pData);
            return dataType != configParser.ConfigModelData.etDataType.Boolean && dataType != configParser.ConfigModelData.etDataType.String && dataType != configParser.ConfigModelData.etDataType.Integer && dataType != configParser.ConfigModelData.etDataType.Double;
        }


        /// <summary>
        /// Independent of IsEmpty: this asks whether the native child collection is empty, while
        /// IsEmpty looks at the value type.
        /// </summary>
        public unsafe bool HasChildren()
        {
            return !Module1.IsModelDataEmpty(m_pData);
        }


        public unsafe ulong ChildCount()
        {
            return Module1.GetModelDataCount(m_pData);
        }

        public virtual IEnumerator GetEnumerator()
        {
            return new ConfigModelData.enumerator(this);
        }


        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                dispose_Unmanaged();
            }
        }


        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Keeps a reference to the data it walks but does not own it, and its Dispose releases
        /// nothing. The index starts at -1, before the first child.
        /// </summary>
        public class enumerator : IEnumerator, IDisposable
        {
            private ConfigModelData inst;
            private int currentIndex = -1;

            public enumerator(ConfigModelData data)
            {
                inst = data;
            }

            /// <summary>
            /// Advances first, then tests against a fresh ChildCount. With two children, successive
            /// calls return true, true, false, leaving the index at 2.
            /// </summary>
            public virtual unsafe bool MoveNext()
            {
                currentIndex = currentIndex + 1;
                return currentIndex < (int)inst.ChildCount();
            }

            public virtual unsafe object Current
            {
                get
                {
                    // Each read asks the indexer again, so nothing is cached between reads.
                    return inst.op_Subscript((ulong)currentIndex);
                }
            }


            public virtual unsafe void Reset()
            {
                currentIndex = -1;
            }


            protected virtual void Dispose(bool disposing)
            {
            }


            public void Dispose()
            {
                Dispose(true);
                System.GC.SuppressFinalize(this);
            }
        }
    }
}
