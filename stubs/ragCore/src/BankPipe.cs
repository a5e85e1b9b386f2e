// Stand-in for ragCore.BankPipe of the engine's RAG tool library: the link to the game's widget banks, which
// ties the game's widget ids to the widgets made for them here and carries packets to the game.
using System;
using System.Collections.Generic;
using System.IO;

namespace ragCore
{
    /// <summary>
    /// A pipe to the game's banks. Packets sent down it are written to the game's stream; a pipe
    /// made without one is not connected and drops them.
    /// </summary>
    public class BankPipe
    {
        private readonly Dictionary<UInt32, Widget> m_Widgets = new Dictionary<UInt32, Widget>();
        private readonly Stream m_Remote;

        public BankPipe()
        {
        }

        public BankPipe(Stream remote)
        {
            m_Remote = remote;
        }

        /// <summary>
        /// Ties the game's widget id to widget.
        /// </summary>
        public void Associate(UInt32 id, Widget widget)
        {
            lock (m_Widgets)
            {
                m_Widgets[id] = widget;
            }
        }

        /// <summary>
        /// The widget tied to the game's id, when there is one of type T; otherwise false with the
        /// reason in errorMessage.
        /// </summary>
        public Boolean RemoteToLocal<T>(UInt32 id, out T widget, out String errorMessage) where T : Widget
        {
            Widget found;
            lock (m_Widgets)
            {
                m_Widgets.TryGetValue(id, out found);
            }

            widget = found as T;
            if (found == null)
            {
                errorMessage = String.Format("No widget with remote id {0}.", id);
            }
            else if (widget == null)
            {
                errorMessage = String.Format("Widget {0} is a {1}, not a {2}.", id, found.GetType().Name, typeof(T).Name);
            }
            else
            {
                errorMessage = null;
            }
            return (widget != null);
        }

        internal void Send(Byte[] packet)
        {
            if (m_Remote != null)
            {
                lock (m_Remote)
                {
                    m_Remote.Write(packet, 0, packet.Length);
                }
            }
        }
    }
}
