// Stand-in for the running game's REST interface (player warp and location, entity selection, camera rotation).
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;

namespace RagProxy
{
    /// <summary>
    /// Answers the game's REST requests (GET http://host:port/Area/Action?args) from the player and
    /// camera state it keeps: Player/Warp, Player/Location, Entity/Select, CameraControl/GetRotation
    /// and CameraControl/SetRotation. Numbers are read and written in the invariant culture.
    /// </summary>
    public class GameRestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;
        private readonly Object _lock = new Object();
        private Double _x, _y, _z, _heading, _camHeading, _camPitch;

        public GameRestServer(IPAddress address, Int32 port)
        {
            _listener.Prefixes.Add(String.Format("http://{0}:{1}/", address, port));
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "GameRestServer" };
            _thread.Start();
        }

        /// <summary>
        /// The id of the last entity selected; 0 before any.
        /// </summary>
        public UInt64 SelectedEntity { get; private set; }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                Int32 status = 200;
                String reply;
                try
                {
                    reply = Answer(context.Request.Url.AbsolutePath.Trim('/'), context.Request.QueryString);
                    if (reply == null)
                    {
                        status = 404;
                        reply = String.Empty;
                    }
                }
                catch (FormatException ex)
                {
                    status = 400;
                    reply = ex.Message;
                }

                Byte[] body = Encoding.UTF8.GetBytes(reply);
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/plain";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The reply to one request; null for an unknown one.
        /// </summary>
        private String Answer(String action, NameValueCollection args)
        {
            lock (_lock)
            {
                switch (action.ToLowerInvariant())
                {
                    case "player/warp":
                        _x = Number(args, "x");
                        _y = Number(args, "y");
                        _z = Number(args, "z");
                        _heading = (args["h"] == null ? _heading : Number(args, "h"));
                        return (String.Empty);
                    case "player/location":
                        // Player position, camera position, camera direction, then the heading as
                        // the tenth value; the camera sits at the player looking along the heading.
                        Double radians = _heading * Math.PI / 180.0;
                        Double[] values = { _x, _y, _z, _x, _y, _z, -Math.Sin(radians), Math.Cos(radians), 0.0, _heading };
                        return (String.Join(",", Array.ConvertAll(values, value => value.ToString("0.###", CultureInfo.InvariantCulture))));
                    case "entity/select":
                        SelectedEntity = UInt64.Parse(args["id"] ?? String.Empty, CultureInfo.InvariantCulture);
                        return (String.Empty);
                    case "cameracontrol/getrotation":
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0.###},{1:0.###}", _camHeading, _camPitch));
                    case "cameracontrol/setrotation":
                        _camHeading = Number(args, "h");
                        _camPitch = Number(args, "p");
                        return (String.Empty);
                    default:
                        return (null);
                }
            }
        }

        private static Double Number(NameValueCollection args, String name)
        {
            return (Double.Parse(args[name] ?? String.Empty, NumberStyles.Float, CultureInfo.InvariantCulture));
        }
    }
}
