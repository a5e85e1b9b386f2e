/*
 * Keeps a remote button in step with its local widget. AddHandlers registers RemoteHandler under
 * the button's type id; on a CREATE packet the handler reads the button's fields, finds the parent
 * widget through the pipe, builds the button, links it to the packet's id and adds it under that
 * parent. Any other command goes to RemoteHandlerBase.
 */
using System.Drawing;

namespace ragWidgets
{
    /// <summary>
    /// Button created by the remote application; it has no value, and pressing it (Activate) tells
    /// the remote side, which runs the button's action.
    /// </summary>
    public class WidgetButton : ragCore.Widget
    {
        protected WidgetButton(ragCore.BankPipe pipe, uint id, string title, string memo, Color fillColor, bool readOnly)
            : base(pipe, id, title, memo, fillColor, readOnly)
        {
        }

        public override int GetWidgetTypeGUID() { return GetStaticGUID(); }

        /// <summary>
        /// AddHandlers registers under this id and UpdateRemote sends it, so both always use the
        /// same value.
        /// </summary>
        public static int GetStaticGUID()
        {
            return ComputeGUID('b', 'u', 't', 'n');
        }

        /// <summary>
        /// Presses the button: a CHANGED packet with no values goes to the remote side.
        /// </summary>
        public void Activate()
        {
            // The remote side is told first, then local listeners are notified.
            UpdateRemote();
            OnValueChanged();
        }

        public override void UpdateRemote()
        {
            ragCore.BankRemotePacket packet = new ragCore.BankRemotePacket(Pipe);
            packet.Begin(ragCore.BankRemotePacket.EnumPacketType.CHANGED, GetStaticGUID(), Id);
            packet.Send();
        }

        public static bool RemoteHandler(ragCore.BankRemotePacket packet, out string errorMessage)
        {
            if (packet.BankCommand == ragCore.BankRemotePacket.EnumPacketType.CREATE)
            {
                // The fields are read in this fixed order, so it must match the order the CREATE
                // packet was written in.
                packet.Begin();
                uint parent = packet.Read_bkWidget();
                string title = packet.Read_const_char();
                string memo = packet.Read_const_char();
                Color fillColor = DeserializeColor(packet.Read_const_char());
                bool readOnly = packet.Read_bool();
                packet.End();

                ragCore.Widget anyParent;
                // If the parent id maps to no local widget, no button is made and false is
                // returned with RemoteToLocal's error message.
                if (packet.BankPipe.RemoteToLocal<ragCore.Widget>(parent, out anyParent, out errorMessage))
                {
                    WidgetButton widget = new WidgetButton(packet.BankPipe, packet.Id, title, memo, fillColor, readOnly);
                    // This links the id to the button, so later packets carrying the id can find
                    // it.
                    packet.BankPipe.Associate(packet.Id, widget);
                    anyParent.AddChild(widget);
                    return true;
                }
                return false;
            }
            return RemoteHandlerBase(packet, GetStaticGUID(), out errorMessage);
        }

        public static void AddHandlers(ragCore.BankRemotePacketProcessor packetProcessor)
        {
            packetProcessor.AddType(GetStaticGUID(), RemoteHandler);
        }
    }
}
