/*
 * Adds a separator widget that the game creates in a bank with a CREATE packet and that holds no
 * value. It is never persisted, sends nothing to the game and is left out of widget searches.
 * RemoteHandler builds it under its parent once the parent id resolves, and hands every other
 * packet type to the shared base handler.
 */
using System.Collections.Generic;
using System.ComponentModel.Design;


using System.Runtime.Serialization.Formatters.Binary;

using System.Drawing;

using LitJson;


namespace ragWidgets
{
    public class WidgetSeparator : ragCore.Widget
    {
        protected WidgetSeparator(ragCore.BankPipe pipe, uint id, string title, string memo, Color fillColor, bool readOnly)
            : base(pipe, id, title, memo, fillColor, readOnly)
        {

        }
        /// <summary>
        /// False, so a separator is never written out when the bank is saved.
        /// </summary>
        public override bool AllowPersist { get { return false; } }

        public override int GetWidgetTypeGUID() { return GetStaticGUID(); }
        public override void UpdateRemote()
        {
        }
        /// <summary>
        /// Overrides the base search, which adds a widget whose title or memo matches, so a
        /// separator never joins the list whatever the flags are.
        /// </summary>
        public override void FindWidgetWithMatchingString(bool includeGroup, bool matchCase, bool matchWholeWord, bool exactMatch, bool checkHelpDesc, string text, ref List<ragCore.Widget> list, int depthToSearch)
        {
            return;		// Don't include in search results
        }
        public static int GetStaticGUID()
        {
            // Packs the four characters one byte each, the first in the lowest byte; AddHandlers
            // uses the result as the key for this type's handler.
            return ComputeGUID('s', 'e', 'p', 'r');
        }
        public static bool RemoteHandler(ragCore.BankRemotePacket packet, out string errorMessage)
        {
            bool success = false;
            if (packet.BankCommand == ragCore.BankRemotePacket.EnumPacketType.CREATE)
            {
                packet.Begin();

                // The fields are read one after another in the order the game writes them in a
                // CREATE packet, so reading them in any other order would misparse everything
                // after.
                uint parent = packet.Read_bkWidget();
                string title = packet.Read_const_char();
                string memo = packet.Read_const_char();
                Color fillColor = ragCore.Widget.DeserializeColor(packet.Read_const_char());
                bool readOnly = packet.Read_bool();
                packet.End();

                ragCore.Widget anyParent;
                // When the parent id is unknown no widget is created, and false comes back with
                // the lookup's error message.
                if (packet.BankPipe.RemoteToLocal<ragCore.Widget>(parent, out anyParent, out errorMessage))
                {
                    WidgetSeparator widget = new WidgetSeparator(packet.BankPipe, packet.Id, title, memo, fillColor, readOnly);
                    // The id is bound to the new widget before it joins its parent, so later
                    // packets carrying this id find it.
                    packet.BankPipe.Associate(packet.Id, widget);
                    anyParent.AddChild(widget);
                    success = true;
                }
            }
            else
            {
                // Every command but CREATE goes here: DESTROY removes the widget from its parent,
                // and any other type fails with an error naming this GUID.
                success = ragCore.Widget.RemoteHandlerBase(packet, GetStaticGUID(), out errorMessage);
            }
            return success;
        }
        public static new void AddHandlers(ragCore.BankRemotePacketProcessor packetProcessor)
        {
            packetProcessor.AddType(GetStaticGUID(), RemoteHandler);
        }
    }
}
