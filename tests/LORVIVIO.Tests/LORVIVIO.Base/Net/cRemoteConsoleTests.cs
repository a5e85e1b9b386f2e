using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using LORVIVIO.Base.Net;
using Xunit;

namespace LORVIVIO.Tests.Base.Net
{
    /// <summary>
    /// The console client against a console on this machine that answers each command with a
    /// zero-terminated reply. The client initialises LogFactory, which is process wide.
    /// </summary>
    [Collection("LogFactory")]
    public class cRemoteConsoleTests
    {
        [Fact]
        public void ReplyWhoseTerminatorIsTheLastByteOfAChunkIsComplete()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                String reply = new String('a', 254);
                Task console = Task.Run(() =>
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        while (stream.ReadByte() != '\n') { }
                        byte[] bytes = new byte[reply.Length + 1];
                        System.Text.Encoding.ASCII.GetBytes(reply, 0, reply.Length, bytes, 0);
                        stream.Write(bytes, 0, bytes.Length);
                        // The connection stays open, as the game's console does.
                        stream.ReadByte();
                    }
                });

                cRemoteConsole remote = new cRemoteConsole();
                Assert.True(remote.Connect(IPAddress.Loopback.ToString(), ((IPEndPoint)listener.LocalEndpoint).Port));
                remote.ReadTimeout = 5000;
                Assert.Equal(reply, remote.SendCommand("sync"));
                remote.DisconnectConsole();
                Assert.True(console.Wait(10000));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
