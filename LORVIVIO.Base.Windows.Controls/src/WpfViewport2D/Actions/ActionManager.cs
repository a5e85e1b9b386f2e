using System;
using System.Collections.Generic;
using System.Windows.Input;
using LORVIVIO.Base.Windows.Controls.WpfViewport2D.Controls;

namespace LORVIVIO.Base.Windows.Controls.WpfViewport2D.Actions
{
    /// <summary>
    /// Mouse events a viewport control can register for.
    /// </summary>
    [Flags]
    public enum MouseEvents
    {
        None = 0,
        Mouse_Down = 1,
        Mouse_Up = 2,
        Mouse_Move = 4,
        Wheel_Move = 8
    }

    /// <summary>
    /// Hands the mouse events of a viewport to the controls registered for them, in the order
    /// they registered; the viewport is the sender.
    /// </summary>
    public class ActionManager
    {
        #region Member Data
        private readonly List<KeyValuePair<ViewportUserControl, MouseEvents>> m_commands =
            new List<KeyValuePair<ViewportUserControl, MouseEvents>>();
        #endregion // Member Data

        #region Controller Methods
        /// <summary>
        /// Registers a control for the given mouse events.
        /// </summary>
        public void RegisterMouseCommand(ViewportUserControl control, MouseEvents events)
        {
            m_commands.Add(new KeyValuePair<ViewportUserControl, MouseEvents>(control, events));
        }

        /// <summary>
        /// Removes every registration of a control.
        /// </summary>
        public void UnregisterMouseCommands(ViewportUserControl control)
        {
            m_commands.RemoveAll(item => item.Key == control);
        }

        public void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            foreach (ViewportUserControl control in Registered(MouseEvents.Mouse_Down))
                control.OnManagerMouseDown(sender, e);
        }

        public void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            foreach (ViewportUserControl control in Registered(MouseEvents.Mouse_Up))
                control.OnManagerMouseUp(sender, e);
        }

        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            foreach (ViewportUserControl control in Registered(MouseEvents.Mouse_Move))
                control.OnManagerMouseMove(sender, e);
        }

        public void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            foreach (ViewportUserControl control in Registered(MouseEvents.Wheel_Move))
                control.OnManagerMouseWheelMove(sender, e);
        }
        #endregion // Controller Methods

        #region Private Methods
        private List<ViewportUserControl> Registered(MouseEvents mouseEvent)
        {
            List<ViewportUserControl> controls = new List<ViewportUserControl>();
            foreach (KeyValuePair<ViewportUserControl, MouseEvents> command in m_commands)
            {
                if ((command.Value & mouseEvent) != 0)
                    controls.Add(command.Key);
            }
            return (controls);
        }
        #endregion // Private Methods
    } // ActionManager
} // LORVIVIO.Base.Windows.Controls.WpfViewport2D.Actions namespace
