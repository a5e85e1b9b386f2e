/*
 * Maps only the leading item count of a file group descriptor, as used in shell drag and drop.
 */
using System.Runtime.InteropServices;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public struct FILEGROUPDESCRIPTOR
    {  // fgd  
        /// <summary>  
        /// UINT cItems  
        /// </summary>  
        public int Count;
    }
}
