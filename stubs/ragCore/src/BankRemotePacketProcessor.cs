// Stand-in for ragCore.BankRemotePacketProcessor of the engine's RAG tool library: hands each packet from the
// game to the handler of its widget type.
using System;
using System.Collections.Generic;

namespace ragCore
{
    /// <summary>
    /// The packet handlers, by widget type GUID.
    /// </summary>
    public class BankRemotePacketProcessor
    {
        public delegate Boolean HandlerDel(BankRemotePacket packet, out String errorMessage);

        private readonly Dictionary<Int32, HandlerDel> m_Handlers = new Dictionary<Int32, HandlerDel>();

        /// <summary>
        /// Sets the handler of the packets for widgets of type guid.
        /// </summary>
        public void AddType(Int32 guid, HandlerDel handler)
        {
            m_Handlers[guid] = handler;
        }

        /// <summary>
        /// Hands packet to the handler of its type; false with the reason when there is none or it
        /// fails.
        /// </summary>
        public Boolean Process(BankRemotePacket packet, out String errorMessage)
        {
            HandlerDel handler;
            if (!m_Handlers.TryGetValue(packet.Guid, out handler))
            {
                errorMessage = String.Format("No handler for widget type 0x{0:X8}.", packet.Guid);
                return (false);
            }
            return (handler(packet, out errorMessage));
        }
    }
}
