// Stands in for xsp4's worker request: one HTTP request of the listener, as the ASP.NET runtime reads and answers it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Hosting;

namespace Xsp4
{
    /// <summary>
    /// An HTTP listener request handed to the ASP.NET runtime; paths are mapped by the hosted application.
    /// </summary>
    internal sealed class ListenerWorkerRequest : SimpleWorkerRequest
    {
        private readonly HttpListenerContext m_Context;
        private readonly byte[] m_Body;

        public ListenerWorkerRequest(HttpListenerContext context)
            : base(Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'), context.Request.Url.Query.TrimStart('?'), TextWriter.Null)
        {
            m_Context = context;
            using (MemoryStream body = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(body);
                m_Body = body.ToArray();
            }
        }

        public override string GetHttpVerbName() { return (m_Context.Request.HttpMethod); }
        public override string GetHttpVersion() { return ("HTTP/" + m_Context.Request.ProtocolVersion); }
        public override string GetRawUrl() { return (m_Context.Request.RawUrl); }
        public override string GetRemoteAddress() { return (m_Context.Request.RemoteEndPoint.Address.ToString()); }
        public override int GetRemotePort() { return (m_Context.Request.RemoteEndPoint.Port); }
        public override string GetLocalAddress() { return (m_Context.Request.LocalEndPoint.Address.ToString()); }
        public override int GetLocalPort() { return (m_Context.Request.LocalEndPoint.Port); }
        public override string GetServerName() { return (m_Context.Request.Url.Host); }

        public override string GetKnownRequestHeader(int index)
        {
            return (m_Context.Request.Headers[GetKnownRequestHeaderName(index)]);
        }

        public override string GetUnknownRequestHeader(string name)
        {
            return (m_Context.Request.Headers[name]);
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> headers = new List<string[]>();
            foreach (string name in m_Context.Request.Headers.AllKeys)
            {
                if (GetKnownRequestHeaderIndex(name) < 0)
                    headers.Add(new string[] { name, m_Context.Request.Headers[name] });
            }
            return (headers.ToArray());
        }

        public override byte[] GetPreloadedEntityBody() { return (m_Body); }
        public override bool IsEntireEntityBodyIsPreloaded() { return (true); }
        public override int GetTotalEntityBodyLength() { return (m_Body.Length); }
        public override int ReadEntityBody(byte[] buffer, int size) { return (0); }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            m_Context.Response.StatusCode = statusCode;
            m_Context.Response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            // The listener writes the length, framing and connection headers itself.
            switch (name.ToLowerInvariant())
            {
                case "content-length":
                case "transfer-encoding":
                case "connection":
                case "keep-alive":
                case "date":
                case "server":
                    break;
                case "content-type":
                    m_Context.Response.ContentType = value;
                    break;
                default:
                    m_Context.Response.AppendHeader(name, value);
                    break;
            }
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            m_Context.Response.OutputStream.Write(data, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                byte[] data = new byte[length < 0 ? file.Length - offset : length];
                int read = file.Read(data, 0, data.Length);
                m_Context.Response.OutputStream.Write(data, 0, read);
            }
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            throw new NotSupportedException("Responses from file handles are not served.");
        }

        public override void FlushResponse(bool finalFlush)
        {
            m_Context.Response.OutputStream.Flush();
        }

        public override void EndOfRequest()
        {
            m_Context.Response.Close();
        }
    }
} // Xsp4 namespace
