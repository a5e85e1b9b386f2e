using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace LORVIVIO.Interop.Microsoft.Office
{
    /// <summary>
    /// Makes an Office automation object usable through one of the duck-typed interfaces of this
    /// assembly (Excel, Word, Outlook): every call on the interface is made on the object by name
    /// (late bound), and objects the call returns come back wrapped in the interface it declares.
    /// </summary>
    /// <remarks>
    /// The object is made from the program's ProgId ("Outlook.Application"). Where COM has no class
    /// for it (COM is not there, or the program is not installed), the class of a loaded assembly or
    /// of an assembly beside the application whose <see cref="ProgIdAttribute"/> or full name is the
    /// ProgId is made instead, so a stand-in for the program plugs in.
    /// </remarks>
    public class COMWrapper : RealProxy, IDisposable
    {
        #region Constants
        /// <summary>
        /// REGDB_E_CLASSNOTREG: the HRESULT COM gives for a ProgId no program is registered under.
        /// </summary>
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);
        #endregion // Constants

        #region Fields
        /// <summary>
        /// Classes found for each ProgId (null when none was found).
        /// </summary>
        private static readonly Dictionary<String, Type> _progIdTypes =
            new Dictionary<String, Type>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The wrapped automation object.
        /// </summary>
        private object _target;

        /// <summary>
        /// The interface the transparent proxy implements.
        /// </summary>
        private readonly Type _interceptType;
        #endregion // Fields

        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="COMWrapper"/> class.
        /// </summary>
        private COMWrapper(object target, Type interceptType)
            : base(interceptType)
        {
            _target = target;
            _interceptType = interceptType;
        }
        #endregion // Constructor

        #region Static Methods
        /// <summary>
        /// Makes the program registered under the ProgId and wraps it in the interface.
        /// </summary>
        /// <exception cref="COMException">
        /// No program is registered under the ProgId (REGDB_E_CLASSNOTREG).
        /// </exception>
        public static object CreateInstance(String progId, Type type)
        {
            Type programType = FindType(progId);
            if (programType == null)
            {
                throw new COMException(
                    String.Format("Class not registered: '{0}'.", progId), REGDB_E_CLASSNOTREG);
            }

            return Wrap(Activator.CreateInstance(programType), type);
        }

        /// <summary>
        /// Wraps an automation object in the interface; null stays null.
        /// </summary>
        public static object Wrap(object comObject, Type type)
        {
            if (comObject == null)
                return null;
            if (type == null || !type.IsInterface)
                throw new ArgumentException("The type to wrap in must be an interface.", "type");

            // An object that is already a wrapper is wrapped again over its own target, so calls
            // do not go through two proxies.
            COMWrapper inner = Unwrap(comObject);
            object target = (inner != null ? inner._target : comObject);
            return new COMWrapper(target, type).GetTransparentProxy();
        }

        /// <summary>
        /// The class made for a ProgId: the one COM has registered, else the class whose ProgId
        /// attribute or full name is the ProgId; null when there is none.
        /// </summary>
        public static Type FindType(String progId)
        {
            lock (_progIdTypes)
            {
                Type type;
                if (!_progIdTypes.TryGetValue(progId, out type))
                {
                    type = FindRegisteredType(progId) ?? FindStandInType(progId);
                    _progIdTypes[progId] = type;
                }
                return type;
            }
        }

        /// <summary>
        /// The class COM has registered under the ProgId; null where COM has none (or is not there).
        /// </summary>
        private static Type FindRegisteredType(String progId)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return null;

            try
            {
                return Type.GetTypeFromProgID(progId, false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The class of a loaded assembly, or else of an assembly in the application's folder,
        /// whose ProgId attribute or full name is the ProgId.
        /// </summary>
        private static Type FindStandInType(String progId)
        {
            List<String> loaded = new List<String>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.IsDynamic && !String.IsNullOrEmpty(assembly.Location))
                    loaded.Add(Path.GetFullPath(assembly.Location));

                Type type = FindTypeIn(assembly, progId);
                if (type != null)
                    return type;
            }

            String folder = AppDomain.CurrentDomain.BaseDirectory;
            if (String.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return null;

            foreach (String filename in Directory.GetFiles(folder, "*.dll").Concat(Directory.GetFiles(folder, "*.exe")))
            {
                if (loaded.Contains(Path.GetFullPath(filename), StringComparer.OrdinalIgnoreCase))
                    continue;

                try
                {
                    Type type = FindTypeIn(Assembly.LoadFrom(filename), progId);
                    if (type != null)
                        return type;
                }
                catch (Exception)
                {
                    // Native libraries and assemblies that do not load hold no stand-in.
                }
            }
            return null;
        }

        private static Type FindTypeIn(Assembly assembly, String progId)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            catch (Exception)
            {
                return null;
            }

            foreach (Type type in types)
            {
                try
                {
                    if (!type.IsClass || type.IsAbstract)
                        continue;

                    ProgIdAttribute attribute = (ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute), false);
                    String name = (attribute != null ? attribute.Value : type.FullName);
                    if (String.Equals(name, progId, StringComparison.OrdinalIgnoreCase) && type.GetConstructor(Type.EmptyTypes) != null)
                        return type;
                }
                catch (Exception)
                {
                    // A type whose members reference assemblies that do not load is not the one.
                }
            }
            return null;
        }

        /// <summary>
        /// The wrapper behind a transparent proxy; null for any other object.
        /// </summary>
        private static COMWrapper Unwrap(object value)
        {
            if (value == null || !RemotingServices.IsTransparentProxy(value))
                return null;
            return RemotingServices.GetRealProxy(value) as COMWrapper;
        }
        #endregion // Static Methods

        #region RealProxy
        /// <summary>
        /// Makes the call on the wrapped object by name.
        /// </summary>
        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            MethodInfo method = (MethodInfo)call.MethodBase;
            try
            {
                object result;
                if (method.DeclaringType == typeof(IDisposable))
                {
                    this.Dispose();
                    result = null;
                }
                else if (method.DeclaringType == typeof(object))
                {
                    result = this.InvokeObjectMethod(method, call.Args);
                }
                else
                {
                    if (_target == null)
                        throw new ObjectDisposedException(_interceptType.Name);

                    object[] args = call.Args.Select(ToArgument).ToArray();
                    result = ToReturnType(this.InvokeOnTarget(method.Name, args), method.ReturnType);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException ex)
            {
                return new ReturnMessage(ex.InnerException ?? ex, call);
            }
            catch (Exception ex)
            {
                return new ReturnMessage(ex, call);
            }
        }

        /// <summary>
        /// A property accessor ("get_Name", "set_Name", "get_Item" for an indexer) is made as a
        /// property get or set of that name, any other method as a method call. Through COM this
        /// is IDispatch; on a .NET object a parameterised property ("get_Range(cell)") that the
        /// class holds as a method of that name is called as that method.
        /// </summary>
        private object InvokeOnTarget(String name, object[] args)
        {
            Type type = _target.GetType();
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            bool isGet = name.StartsWith("get_", StringComparison.Ordinal);
            bool isSet = name.StartsWith("set_", StringComparison.Ordinal);
            if (!isGet && !isSet)
                return type.InvokeMember(name, flags | BindingFlags.InvokeMethod, null, _target, args);

            String property = name.Substring(4);
            try
            {
                return type.InvokeMember(property, flags | (isGet ? BindingFlags.GetProperty : BindingFlags.SetProperty), null, _target, args);
            }
            catch (MissingMemberException)
            {
                if (Marshal.IsComObject(_target) || !isGet || args.Length == 0)
                    throw;
                return type.InvokeMember(property, flags | BindingFlags.InvokeMethod, null, _target, args);
            }
        }

        /// <summary>
        /// Equals, GetHashCode and ToString answer for the wrapped object; GetType gives the
        /// interface.
        /// </summary>
        private object InvokeObjectMethod(MethodInfo method, object[] args)
        {
            switch (method.Name)
            {
                case "Equals":
                    COMWrapper other = Unwrap(args[0]);
                    return Object.Equals(_target, (other != null ? other._target : args[0]));
                case "GetHashCode":
                    return (_target != null ? _target.GetHashCode() : 0);
                case "GetType":
                    return _interceptType;
                default:
                    return (_target != null ? _target.ToString() : _interceptType.FullName);
            }
        }

        /// <summary>
        /// A wrapped argument goes in as the object it wraps, and an enum as its number, as COM
        /// passes it.
        /// </summary>
        private static object ToArgument(object value)
        {
            COMWrapper wrapper = Unwrap(value);
            if (wrapper != null)
                return wrapper._target;
            if (value is Enum)
                return Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            return value;
        }

        /// <summary>
        /// An object returned where the interface declares an interface it does not implement is
        /// wrapped in it; a number where it declares an enum becomes that enum; any other value is
        /// converted to the declared type where it is not one already.
        /// </summary>
        private static object ToReturnType(object value, Type returnType)
        {
            if (value == null || returnType == typeof(void) || returnType.IsInstanceOfType(value))
                return value;
            if (returnType.IsInterface)
                return Wrap(value, returnType);
            if (returnType.IsEnum)
                return Enum.ToObject(returnType, value);
            return Convert.ChangeType(value, returnType);
        }
        #endregion // RealProxy

        #region IDisposable
        /// <summary>
        /// Lets go of the wrapped object (releasing its COM reference); calls after this fail.
        /// </summary>
        public void Dispose()
        {
            object target = _target;
            _target = null;
            if (target != null && Marshal.IsComObject(target))
                Marshal.ReleaseComObject(target);
        }
        #endregion // IDisposable
    } // LORVIVIO.Interop.Microsoft.Office.COMWrapper {Class}
} // LORVIVIO.Interop.Microsoft.Office {Namespace}
