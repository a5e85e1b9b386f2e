/*
 * Contract for types that load their data from a WMI ManagementScope.
 */
using System.Management;

namespace LORVIVIO.Base.Reflection
{
    public interface IWMIInfo
    {
        void LoadData(ManagementScope scope);
    } // LORVIVIO.Base.Reflection.IWMIInfo
} // LORVIVIO.Base.Reflection
