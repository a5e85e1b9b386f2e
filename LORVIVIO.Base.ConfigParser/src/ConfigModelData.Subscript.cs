using System;

namespace LORVIVIO.Base.ConfigParser
{
    public partial class ConfigModelData
    {
        /// <summary>
        /// Child value at index, as a copy this caller owns.
        /// </summary>
        public unsafe ConfigModelData op_Subscript(ulong index)
        {
            configParser.ConfigModelData* child = Module1.GetModelDataChild(m_pData, index);
            try
            {
                return new ConfigModelData(child);
            }
            finally
            {
                Module1.DisposeModelData(child);
                Module1.FreeMemory(child);
            }
        }
    }
}
