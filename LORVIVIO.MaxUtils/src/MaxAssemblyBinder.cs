using System;
using System.Runtime.Serialization;
using System.Reflection;

namespace LORVIVIO.MaxUtils
{
    /// <summary>
    /// Resolves serialized type names against assemblies already loaded in the current AppDomain,
    /// matching on the simple assembly name only. Version, culture and key differences are
    /// therefore ignored. It returns null when no loaded assembly matches or the lookup throws.
    /// </summary>
    public class MaxAssemblyBinder : System.Runtime.Serialization.SerializationBinder
    {
        public override Type BindToType(String assemblyName, String typeName)
        {
            Type retType = null;

            try
            {
                String currSimpleName = assemblyName.Split(',')[0];
                Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();

                foreach(Assembly a in loadedAssemblies)
                {
                    String aSimpleName = a.FullName.Split(',')[0];
                    if (aSimpleName == currSimpleName)
                    {
                        retType = a.GetType(typeName);
                        break;
                    }            
            
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return retType;
        }

    }
}
