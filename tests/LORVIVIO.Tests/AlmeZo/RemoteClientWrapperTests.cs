using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using AlmeZo;
using LORVIVIO.Tests.RagClients;
using Xunit;

namespace LORVIVIO.Tests.RemoteClient
{
    /// <summary>
    /// The wrapper against the game and RAG proxy stand-in on 127.0.0.2. Under Mono,
    /// AssignProxyAddress returns false: it subscribes to connection events at the local proxy,
    /// which RagClientFactory reaches over a named pipe, and Mono's WCF has no named-pipe client.
    /// The game found is kept all the same, so the widget and console calls go on over TCP.
    /// </summary>
    [Collection("RagProxy")]
    public class RemoteClientWrapperTests
    {
        private readonly RagProxyFixture _proxy;

        public RemoteClientWrapperTests(RagProxyFixture proxy)
        {
            _proxy = proxy;
        }

        [Fact]
        public void DrivesTheGamesWidgetsAndConsole()
        {
            RemoteClientWrapper wrapper = RemoteClientWrapper.GetInstance();
            _proxy.Host.Widgets.Write("Debug/Frames/Limit", 30);

            CallNative("AssignProxyAddress", RagProxyFixture.Address.ToString());
            Assert.True(wrapper.IsConnected());
            Assert.Equal("Win64", CallNative("GetPlatform"));

            UInt32 id = (UInt32)CallNative("GetWidgetId", "Debug/Frames/Limit");
            wrapper.WriteIntWidget(id, 60);
            Assert.Equal(60, _proxy.Host.Widgets.Read("Debug/Frames/Limit"));
            Assert.Equal(60, wrapper.ReadIntWidget(id));

            Assert.Equal("60", CallNative("SendCommand", "Debug/Frames/Limit"));
            Assert.Contains("Debug/Frames/Limit", _proxy.Host.Game.Commands);
        }

        [Fact]
        public void FailuresComeBackAsFallbackValues()
        {
            RemoteClientWrapper wrapper = RemoteClientWrapper.GetInstance();
            CallNative("AssignProxyAddress", RagProxyFixture.Address.ToString());

            // The service's fault for an unknown path is caught and logged.
            Assert.Equal(UInt32.MaxValue, CallNative("GetWidgetId", "No/Such/Widget"));

            // An errored command gives null, and its details go to the debug output.
            List<String> lines = new List<String>();
            LineListener listener = new LineListener(lines);
            Trace.Listeners.Add(listener);
            try
            {
                Assert.Null(CallNative("SendCommand", "no_such_command 1"));
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            Assert.Contains("Unknown command 'no_such_command'.", lines);

            // Once disconnected, nothing reaches the game.
            _proxy.Host.Widgets.Write("Debug/Count", 5);
            UInt32 id = (UInt32)CallNative("GetWidgetId", "Debug/Count");
            wrapper.Disconnect();
            Assert.False(wrapper.IsConnected());
            Assert.Equal(-1, wrapper.ReadIntWidget(id));
            Assert.Null(CallNative("SendCommand", "Debug/Count"));
        }

        /// <summary>
        /// Calls a wrapper method as its native host does: each string goes in as a NUL-terminated
        /// ANSI block (sbyte*), and a returned block comes back as a string and is freed.
        /// </summary>
        private static Object CallNative(String name, params Object[] args)
        {
            MethodInfo method = typeof(RemoteClientWrapper).GetMethods().Single(m => m.Name == name &&
                m.GetParameters().Select(p => p.ParameterType.IsPointer ? typeof(String) : p.ParameterType)
                    .SequenceEqual(args.Select(a => a.GetType())));

            // IL passes pointers as native ints, so a thunk over IntPtr calls the method directly.
            Type[] types = method.GetParameters().Select(p => p.ParameterType.IsPointer ? typeof(IntPtr) : p.ParameterType)
                .Prepend(typeof(RemoteClientWrapper)).ToArray();
            DynamicMethod thunk = new DynamicMethod(name, method.ReturnType.IsPointer ? typeof(IntPtr) : method.ReturnType,
                types, typeof(RemoteClientWrapperTests).Module, true);
            ILGenerator il = thunk.GetILGenerator();
            for (Int16 i = 0; i < types.Length; i++)
            {
                il.Emit(OpCodes.Ldarg, i);
            }
            il.Emit(OpCodes.Call, method);
            il.Emit(OpCodes.Ret);

            Object[] values = args.Select(a => a is String ? Marshal.StringToHGlobalAnsi((String)a) : a)
                .Prepend(RemoteClientWrapper.GetInstance()).ToArray();
            try
            {
                Object result = thunk.Invoke(null, values);
                if (!method.ReturnType.IsPointer)
                {
                    return (result);
                }
                IntPtr block = (IntPtr)result;
                if (block == IntPtr.Zero)
                {
                    return (null);
                }
                String text = Marshal.PtrToStringAnsi(block);
                Marshal.FreeHGlobal(block);
                return (text);
            }
            finally
            {
                foreach (IntPtr block in values.OfType<IntPtr>())
                {
                    Marshal.FreeHGlobal(block);
                }
            }
        }

        private sealed class LineListener : TraceListener
        {
            private readonly List<String> _lines;

            public LineListener(List<String> lines)
            {
                _lines = lines;
            }

            public override void Write(String message)
            {
            }

            public override void WriteLine(String message)
            {
                _lines.Add(message);
            }
        }
    }
}
