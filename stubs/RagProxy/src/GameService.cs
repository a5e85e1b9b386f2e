// Stand-in for a game's RAG services (widgets, console, input) as the RAG proxy serves them for one game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Windows.Input;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Math;
using LORVIVIO.Rag.Contracts.Data;
using LORVIVIO.Rag.Contracts.Services;

namespace RagProxy
{
    /// <summary>
    /// The game's services: its widgets (kept in a WidgetStore), its console (which keeps every
    /// command and runs widget commands: "path" reads a widget, "path value" writes it) and its
    /// input queue. A missing widget reads as the fallback the clients document (false, zero, grey,
    /// null); an unknown widget id is a fault.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    public class GameService : IWidgetService, IConsoleService, IInputService
    {
        private readonly WidgetStore _widgets;
        private readonly List<String> _commands = new List<String>();
        private readonly List<String> _input = new List<String>();

        public GameService(WidgetStore widgets)
        {
            _widgets = widgets;
        }

        /// <summary>
        /// The console commands received, oldest first.
        /// </summary>
        public IList<String> Commands
        {
            get { lock (_commands) { return (_commands.ToList()); } }
        }

        /// <summary>
        /// The input events received, oldest first, as "event key" or "event x y wheel width height".
        /// </summary>
        public IList<String> Input
        {
            get { lock (_input) { return (_input.ToList()); } }
        }

        #region IWidgetService
        public bool WidgetExists(String widgetPath)
        {
            return (_widgets.Exists(widgetPath));
        }

        public bool WidgetExists(UInt32 widgetId)
        {
            return (_widgets.Exists(widgetId));
        }

        public UInt32 GetWidgetId(String widgetPath)
        {
            return (Resolve(() => _widgets.GetId(widgetPath)));
        }

        public String GetWidgetPath(UInt32 widgetId)
        {
            return (PathOf(widgetId));
        }

        public void AddBankReference(String bankPath)
        {
            _widgets.ReferenceBank(bankPath, 1);
        }

        public void AddBankReference(UInt32 widgetId)
        {
            AddBankReference(PathOf(widgetId));
        }

        public void RemoveBankReference(String bankPath)
        {
            _widgets.ReferenceBank(bankPath, -1);
        }

        public void RemoveBankReference(UInt32 widgetId)
        {
            RemoveBankReference(PathOf(widgetId));
        }

        public void SendSyncCommand(UInt32 timeout)
        {
            // Widget values are kept here, so they are always in step with the caller.
        }

        public void PressButton(String widgetPath)
        {
            _widgets.Press(widgetPath);
        }

        public void PressButton(UInt32 widgetId)
        {
            PressButton(PathOf(widgetId));
        }

        public void PressVCRButton(String widgetPath, VCRButton button)
        {
            _widgets.Write(widgetPath, button);
        }

        public void PressVCRButton(UInt32 widgetId, VCRButton button)
        {
            PressVCRButton(PathOf(widgetId), button);
        }

        public bool ReadBoolWidget(String widgetPath)
        {
            return (_widgets.Read<bool>(widgetPath, false));
        }

        public bool ReadBoolWidget(UInt32 widgetId)
        {
            return ReadBoolWidget(PathOf(widgetId));
        }

        public Colour ReadColourWidget(String widgetPath)
        {
            return (_widgets.Read<Colour>(widgetPath, Colour.Grey));
        }

        public Colour ReadColourWidget(UInt32 widgetId)
        {
            return ReadColourWidget(PathOf(widgetId));
        }

        public float ReadFloatWidget(String widgetPath)
        {
            return (_widgets.Read<float>(widgetPath, 0.0f));
        }

        public float ReadFloatWidget(UInt32 widgetId)
        {
            return ReadFloatWidget(PathOf(widgetId));
        }

        public Range<float> ReadFloatWidgetLimits(String widgetPath)
        {
            return (_widgets.Read(widgetPath) is float ? new Range<float>(float.MinValue, float.MaxValue) : null);
        }

        public Range<float> ReadFloatWidgetLimits(UInt32 widgetId)
        {
            return ReadFloatWidgetLimits(PathOf(widgetId));
        }

        public int ReadIntWidget(String widgetPath)
        {
            return (_widgets.Read<int>(widgetPath, 0));
        }

        public int ReadIntWidget(UInt32 widgetId)
        {
            return ReadIntWidget(PathOf(widgetId));
        }

        public String ReadStringWidget(String widgetPath)
        {
            return (_widgets.Read<String>(widgetPath, null));
        }

        public String ReadStringWidget(UInt32 widgetId)
        {
            return ReadStringWidget(PathOf(widgetId));
        }

        public Vector2f ReadVector2Widget(String widgetPath)
        {
            return (_widgets.Read<Vector2f>(widgetPath, new Vector2f()));
        }

        public Vector2f ReadVector2Widget(UInt32 widgetId)
        {
            return ReadVector2Widget(PathOf(widgetId));
        }

        public Vector3f ReadVector3Widget(String widgetPath)
        {
            return (_widgets.Read<Vector3f>(widgetPath, new Vector3f()));
        }

        public Vector3f ReadVector3Widget(UInt32 widgetId)
        {
            return ReadVector3Widget(PathOf(widgetId));
        }

        public Vector4f ReadVector4Widget(String widgetPath)
        {
            return (_widgets.Read<Vector4f>(widgetPath, new Vector4f()));
        }

        public Vector4f ReadVector4Widget(UInt32 widgetId)
        {
            return ReadVector4Widget(PathOf(widgetId));
        }

        public Matrix33f ReadMatrix33Widget(String widgetPath)
        {
            return (_widgets.Read<Matrix33f>(widgetPath, new Matrix33f()));
        }

        public Matrix33f ReadMatrix33Widget(UInt32 widgetId)
        {
            return ReadMatrix33Widget(PathOf(widgetId));
        }

        public Matrix34f ReadMatrix34Widget(String widgetPath)
        {
            return (_widgets.Read<Matrix34f>(widgetPath, new Matrix34f()));
        }

        public Matrix34f ReadMatrix34Widget(UInt32 widgetId)
        {
            return ReadMatrix34Widget(PathOf(widgetId));
        }

        public Matrix44f ReadMatrix44Widget(String widgetPath)
        {
            return (_widgets.Read<Matrix44f>(widgetPath, new Matrix44f()));
        }

        public Matrix44f ReadMatrix44Widget(UInt32 widgetId)
        {
            return ReadMatrix44Widget(PathOf(widgetId));
        }

        public Byte[] ReadDataWidget(String widgetPath)
        {
            return (_widgets.Read<Byte[]>(widgetPath, null));
        }

        public Byte[] ReadDataWidget(UInt32 widgetId)
        {
            return ReadDataWidget(PathOf(widgetId));
        }

        public String[] GetComboBoxItems(String widgetPath)
        {
            return (_widgets.Read<String[]>(widgetPath, null));
        }

        public String[] GetComboBoxItems(UInt32 widgetId)
        {
            return GetComboBoxItems(PathOf(widgetId));
        }

        public String[] GetGroupChildNames(String widgetPath)
        {
            return (_widgets.GetChildNames(widgetPath));
        }

        public String[] GetGroupChildNames(UInt32 widgetId)
        {
            return GetGroupChildNames(PathOf(widgetId));
        }

        public void WriteBoolWidget(String widgetPath, bool value)
        {
            _widgets.Write(widgetPath, value);
        }

        public void WriteBoolWidget(UInt32 widgetId, bool value)
        {
            WriteBoolWidget(PathOf(widgetId), value);
        }

        public void WriteColourWidget(String widgetPath, Colour value)
        {
            _widgets.Write(widgetPath, value);
        }

        public void WriteColourWidget(UInt32 widgetId, Colour value)
        {
            WriteColourWidget(PathOf(widgetId), value);
        }

        public void WriteFloatWidget(String widgetPath, float value)
        {
            _widgets.Write(widgetPath, value);
        }

        public void WriteFloatWidget(UInt32 widgetId, float value)
        {
            WriteFloatWidget(PathOf(widgetId), value);
        }

        public void WriteIntWidget(String widgetPath, int value)
        {
            _widgets.Write(widgetPath, value);
        }

        public void WriteIntWidget(UInt32 widgetId, int value)
        {
            WriteIntWidget(PathOf(widgetId), value);
        }

        public void WriteStringWidget(String widgetPath, String value)
        {
            _widgets.Write(widgetPath, value);
        }

        public void WriteStringWidget(UInt32 widgetId, String value)
        {
            WriteStringWidget(PathOf(widgetId), value);
        }

        public void WriteVector2Widget(String widgetPath, Vector2f value)
        {
            _widgets.Write(widgetPath, value);
        }

        public void WriteVector2Widget(UInt32 widgetId, Vector2f value)
        {
            WriteVector2Widget(PathOf(widgetId), value);
        }

        public void WriteVector3Widget(String widgetPath, Vector3f value)
        {
            _widgets.Write(widgetPath, value);
        }

        public void WriteVector3Widget(UInt32 widgetId, Vector3f value)
        {
            WriteVector3Widget(PathOf(widgetId), value);
        }

        public void WriteVector4Widget(String widgetPath, Vector4f value)
        {
            _widgets.Write(widgetPath, value);
        }

        public void WriteVector4Widget(UInt32 widgetId, Vector4f value)
        {
            WriteVector4Widget(PathOf(widgetId), value);
        }

        public void WriteMatrix33Widget(String widgetPath, Matrix33f value)
        {
            _widgets.Write(widgetPath, value);
        }

        public void WriteMatrix33Widget(UInt32 widgetId, Matrix33f value)
        {
            WriteMatrix33Widget(PathOf(widgetId), value);
        }

        public void WriteMatrix34Widget(String widgetPath, Matrix34f value)
        {
            _widgets.Write(widgetPath, value);
        }

        public void WriteMatrix34Widget(UInt32 widgetId, Matrix34f value)
        {
            WriteMatrix34Widget(PathOf(widgetId), value);
        }

        public void WriteMatrix44Widget(String widgetPath, Matrix44f value)
        {
            _widgets.Write(widgetPath, value);
        }

        public void WriteMatrix44Widget(UInt32 widgetId, Matrix44f value)
        {
            WriteMatrix44Widget(PathOf(widgetId), value);
        }

        public void WriteDataWidget(String widgetPath, Byte[] value)
        {
            _widgets.Write(widgetPath, value);
        }

        public void WriteDataWidget(UInt32 widgetId, Byte[] value)
        {
            WriteDataWidget(PathOf(widgetId), value);
        }
        #endregion // IWidgetService

        #region IConsoleService
        public ConsoleCommandResponse ExecuteCommand(String fullCommand)
        {
            lock (_commands)
            {
                _commands.Add(fullCommand);
            }

            String[] tokens = (fullCommand ?? String.Empty).Split(new Char[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
            Object current = (tokens.Length > 0 ? _widgets.Read(tokens[0]) : null);
            if (current == null)
            {
                return (new ConsoleCommandResponse()
                {
                    State = ConsoleCommandExecutionState.Errored,
                    ExceptionDetails = String.Format("Unknown command '{0}'.", tokens.Length > 0 ? tokens[0] : String.Empty)
                });
            }
            if (tokens.Length == 1)
            {
                return (new ConsoleCommandResponse()
                {
                    State = ConsoleCommandExecutionState.Completed,
                    Response = Convert.ToString(current, CultureInfo.InvariantCulture)
                });
            }

            try
            {
                Object value = (current is String ? tokens[1] : Convert.ChangeType(tokens[1], current.GetType(), CultureInfo.InvariantCulture));
                _widgets.Write(tokens[0], value);
                return (new ConsoleCommandResponse() { State = ConsoleCommandExecutionState.Completed, Response = String.Empty });
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return (new ConsoleCommandResponse() { State = ConsoleCommandExecutionState.Errored, ExceptionDetails = ex.Message });
            }
        }
        #endregion // IConsoleService

        #region IInputService
        public void QueueKeyboardEvent(KeyboardEvent evt, Key key)
        {
            lock (_input)
            {
                _input.Add(String.Format("{0} {1}", evt, key));
            }
        }

        public void QueueMouseEvent(MouseEvent evt, double x, double y, int wheelDelta, double width, double height)
        {
            lock (_input)
            {
                _input.Add(String.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5}", evt, x, y, wheelDelta, width, height));
            }
        }
        #endregion // IInputService

        #region Private Methods
        private String PathOf(UInt32 widgetId)
        {
            return (Resolve(() => _widgets.GetPath(widgetId)));
        }

        private static T Resolve<T>(Func<T> lookup)
        {
            try
            {
                return (lookup());
            }
            catch (KeyNotFoundException ex)
            {
                throw new FaultException(ex.Message);
            }
        }
        #endregion // Private Methods
    }
}
