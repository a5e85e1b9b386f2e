/*
 * Checks how uiActionManager routes a mouse wheel event. WheelAction counts its own MouseWheel
 * calls. The test registers two primary actions and one secondary action, makes select the default
 * primary and sends one wheel event. It then reads each counter to see which actions the event
 * reached and how often.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LORVIVIO.Base.Actions;
using LORVIVIO.Base.Command;
using Xunit;

namespace LORVIVIO.Tests.Base.Forms
{
    /// <summary>
    /// Input routing: the active primary action and every secondary action get each event once.
    /// </summary>
    public class uiActionManagerTests
    {
        /// <summary>
        /// A toggle action whose only behaviour is counting MouseWheel calls, so the counters show
        /// where the manager sent an event.
        /// </summary>
        private sealed class WheelAction : uiToggleAction
        {
            public int Wheels;

            public WheelAction(String text)
                : base(text, null, Color.Empty)
            {
            }

            public override void MouseWheel(Object sender, MouseEventArgs e)
            {
                ++this.Wheels;
            }
        }

        [Fact]
        public void MouseWheelReachesTheActivePrimaryActionOnce()
        {
            uiActionManager manager = new uiActionManager(new cCommandManager());
            WheelAction select = new WheelAction("Select");
            WheelAction move = new WheelAction("Move");
            WheelAction zoom = new WheelAction("Zoom");
            manager.Add(select, etToggleActionType.Primary);
            manager.Add(move, etToggleActionType.Primary);
            manager.Add(zoom, etToggleActionType.Secondary);
            // Move is also registered as primary, but the assertions expect only select, the
            // default, to get the event.
            manager.DefaultPrimaryToggleAction = select;

            // One wheel notch: delta 120 at point (10, 10), with no button held and a null sender.
            manager.OnMouseWheel(null, new MouseEventArgs(MouseButtons.None, 0, 10, 10, 120));

            // Expected counts: select 1, move 0, zoom 1. That is one primary plus the secondary,
            // each reached exactly once.
            Assert.Equal(1, select.Wheels);
            Assert.Equal(0, move.Wheels);
            Assert.Equal(1, zoom.Wheels);
        }
    }
}
