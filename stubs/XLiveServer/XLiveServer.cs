// A plain stand-in for the game service, which can't be had here. It listens on 127.0.0.1 as the
// HTTP proxy that HttpClient.DefaultProxy points at: a request with an absolute URL is answered in
// plain text, and a CONNECT is answered inside TLS with the committed test certificate for
// api.playernet.example. Every command is answered by ServiceState from its in-memory state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace XLiveServerStub
{
    public sealed class XLiveServer : IDisposable
    {
        private readonly TcpListener m_Listener;
        private readonly X509Certificate2 m_Certificate;
        private readonly ServiceState m_State = new ServiceState();

        private XLiveServer(int port)
        {
            string folder = AppContext.BaseDirectory;
            m_Certificate = X509Certificate2.CreateFromPemFile(Path.Combine(folder, "xlive.pem"), Path.Combine(folder, "xlive.key.pem"));
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_Listener.Start();
            Task.Run(AcceptLoop);
        }

        /// <summary>
        /// Starts the stand-in on 127.0.0.1; port 0 takes any free port.
        /// </summary>
        public static XLiveServer Start(int port)
        {
            return new XLiveServer(port);
        }

        public int Port
        {
            get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// The commands received so far, in order, each with its query string.
        /// </summary>
        public IList<string> Requests
        {
            get { lock (m_State) { return new List<string>(m_State.Requests); } }
        }

        public void Dispose()
        {
            m_Listener.Stop();
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await m_Listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // The library never disposes its HttpClients, so each connection gets its own task.
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    string[] head = ReadHead(stream);
                    string[] requestLine = head[0].Split(' ');
                    string method = requestLine[0];
                    string target = requestLine[1];
                    if (method == "CONNECT")
                    {
                        byte[] established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                        stream.Write(established, 0, established.Length);
                        SslStream ssl = new SslStream(stream);
                        await ssl.AuthenticateAsServerAsync(m_Certificate);
                        stream = ssl;
                        head = ReadHead(stream);
                        requestLine = head[0].Split(' ');
                        method = requestLine[0];
                        target = "https://" + target.Split(':')[0] + requestLine[1];
                    }
                    Uri url;
                    if (!Uri.TryCreate(target, UriKind.Absolute, out url) || (url.Scheme != "http" && url.Scheme != "https"))
                    {
                        Respond(stream, "400 Bad Request", "text/plain", new byte[0]);
                        return;
                    }
                    byte[] body = ReadBody(stream, head);
                    Answer(stream, method, url, body);
                    stream.Flush();
                }
                catch (Exception)
                {
                    // A connection that breaks off is dropped.
                }
            }
        }

        private void Answer(Stream stream, string method, Uri url, byte[] body)
        {
            string[] path = url.AbsolutePath.Trim('/').Split('/');
            if (path.Length == 2 && path[0] == "method" && method == "GET")
            {
                string reply;
                lock (m_State)
                {
                    m_State.Requests.Add(Uri.UnescapeDataString(path[1]) + url.Query);
                    reply = m_State.Handle(Uri.UnescapeDataString(path[1]), ParseQuery(url.Query));
                }
                Respond(stream, "200 OK", "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(reply));
                return;
            }
            if (path.Length == 2 && path[0] == "upload" && method == "POST")
            {
                bool stored;
                lock (m_State)
                {
                    stored = m_State.StorePhoto(path[1], body);
                }
                Respond(stream, stored ? "200 OK" : "404 Not Found", "text/xml; charset=utf-8", Encoding.UTF8.GetBytes("<Upload/>"));
                return;
            }
            if (path.Length == 2 && path[0] == "photo" && method == "GET")
            {
                byte[] photo;
                lock (m_State)
                {
                    photo = m_State.GetPhoto(path[1]);
                }
                if (photo != null)
                {
                    Respond(stream, "200 OK", "application/octet-stream", photo);
                    return;
                }
            }
            Respond(stream, "404 Not Found", "text/plain", new byte[0]);
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var parameters = new Dictionary<string, string>();
            foreach (string pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(equals < 0 ? pair : pair.Substring(0, equals));
                parameters[key] = equals < 0 ? "" : Uri.UnescapeDataString(pair.Substring(equals + 1));
            }
            return parameters;
        }

        /// <summary>
        /// Reads the request line and headers byte by byte, so nothing after the blank line is
        /// consumed.
        /// </summary>
        private static string[] ReadHead(Stream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 4 || bytes[bytes.Count - 4] != '\r' || bytes[bytes.Count - 3] != '\n'
                || bytes[bytes.Count - 2] != '\r' || bytes[bytes.Count - 1] != '\n')
            {
                int next = stream.ReadByte();
                if (next < 0)
                {
                    throw new EndOfStreamException();
                }
                bytes.Add((byte)next);
            }
            return Encoding.ASCII.GetString(bytes.ToArray()).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        }

        private static byte[] ReadBody(Stream stream, string[] head)
        {
            int length = 0;
            foreach (string header in head)
            {
                if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                {
                    length = int.Parse(header.Substring("Content-Length:".Length).Trim());
                }
            }
            byte[] body = new byte[length];
            stream.ReadExactly(body, 0, length);
            return body;
        }

        private static void Respond(Stream stream, string status, string contentType, byte[] body)
        {
            string head = "HTTP/1.1 " + status + "\r\nContent-Type: " + contentType + "\r\nContent-Length: " + body.Length
                + "\r\nConnection: close\r\n\r\n";
            byte[] headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(body, 0, body.Length);
        }
    }
}
