// Stand-in for the game's servers: the lobby and the CDN, hand-written HTTP/1.1 over a TcpListener.
// Requests come straight or through HTTP_PROXY, so the request target may be origin-form (/path) or
// absolute-form (http://host:port/path). Routes go by the path's last segment, query ignored:
//   getserverdatas           the lobby list (one member: this machine's servers)
//   BaseConfig.txt           [{name, md5, size}] for game_base_config, main_dll, game_words_config
//   MainDll.dll.bytes.core, MainDllTest.dll.bytes.core   MainDll.dll, .core-encoded (404 if the file is absent)
//   SecurityDll.dll.core     SecurityDll.dll, .core-encoded (404 if absent)
//   GameBaseConfig.zip, GameWordsConfig.zip
//   anything else (GET or POST)   a small PNG
// Every answer: Content-Length, Connection: close, then the connection is closed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace Server
{
    internal sealed class HttpServer
    {
        private readonly GameServers owner;
        private readonly TcpListener listener;
        private readonly byte[] baseZip = Cdn.GameBaseConfigZip();
        private readonly byte[] wordsZip = Cdn.GameWordsConfigZip();
        private readonly byte[] png = Cdn.Png(8, 8, 0x40, 0x80, 0xC0);
        private readonly Dictionary<string, byte[]> coreCache = new Dictionary<string, byte[]>();
        private volatile bool stopped;

        public int Port { get; private set; }

        public HttpServer(int port, GameServers owner)
        {
            this.owner = owner;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread t = new Thread(AcceptLoop) { IsBackground = true, Name = "http accept" };
            t.Start();
        }

        public void Stop()
        {
            stopped = true;
            try { listener.Stop(); } catch { }
        }

        private void AcceptLoop()
        {
            while (!stopped)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); }
                catch { break; }
                ThreadPool.QueueUserWorkItem(_ => Serve(c));
            }
        }

        private void Serve(TcpClient c)
        {
            using (c)
            {
                try
                {
                    c.ReceiveTimeout = 10000;
                    NetworkStream s = c.GetStream();
                    string head;
                    byte[] rest;
                    if (!ReadHead(s, out head, out rest)) return;
                    string[] lines = head.Split("\r\n");
                    string requestLine = lines[0];
                    string[] parts = requestLine.Split(' ');
                    string method = parts[0];
                    string target = parts.Length > 1 ? parts[1] : "/";

                    int contentLength = 0;
                    bool expectContinue = false;
                    for (int i = 1; i < lines.Length; i++)
                    {
                        int colon = lines[i].IndexOf(':');
                        if (colon <= 0) continue;
                        string name = lines[i].Substring(0, colon).Trim();
                        string value = lines[i].Substring(colon + 1).Trim();
                        if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) int.TryParse(value, out contentLength);
                        if (name.Equals("Expect", StringComparison.OrdinalIgnoreCase) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase)) expectContinue = true;
                    }
                    if (expectContinue && rest.Length < contentLength)
                    {
                        byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                        s.Write(cont, 0, cont.Length);
                    }
                    byte[] body = new byte[contentLength];
                    int got = Math.Min(rest.Length, contentLength);
                    Buffer.BlockCopy(rest, 0, body, 0, got);
                    while (got < contentLength)
                    {
                        int n = s.Read(body, got, contentLength - got);
                        if (n <= 0) break;
                        got += n;
                    }
                    owner.Write("http: " + requestLine + (contentLength > 0 ? " (body " + contentLength + " bytes)" : ""));

                    int status;
                    string contentType;
                    byte[] answer;
                    Route(target, out status, out contentType, out answer);
                    string reason = status == 200 ? "OK" : status == 404 ? "Not Found" : "Internal Server Error";
                    string headers = "HTTP/1.1 " + status + " " + reason + "\r\n" +
                                     "Content-Type: " + contentType + "\r\n" +
                                     "Content-Length: " + answer.Length + "\r\n" +
                                     "Connection: close\r\n\r\n";
                    byte[] hb = Encoding.ASCII.GetBytes(headers);
                    s.Write(hb, 0, hb.Length);
                    if (!method.Equals("HEAD", StringComparison.OrdinalIgnoreCase)) s.Write(answer, 0, answer.Length);
                    s.Flush();
                    c.Client.Shutdown(SocketShutdown.Send);
                }
                catch (Exception e)
                {
                    if (!stopped) owner.Write("http: error " + e.Message);
                }
            }
        }

        /// <summary>Reads up to the blank line; rest is whatever body bytes came with it.</summary>
        private static bool ReadHead(NetworkStream s, out string head, out byte[] rest)
        {
            MemoryStream ms = new MemoryStream();
            byte[] chunk = new byte[4096];
            head = null;
            rest = null;
            while (ms.Length < 65536)
            {
                int n = s.Read(chunk, 0, chunk.Length);
                if (n <= 0) return false;
                ms.Write(chunk, 0, n);
                byte[] all = ms.GetBuffer();
                int len = (int)ms.Length;
                for (int i = 3; i < len; i++)
                {
                    if (all[i - 3] == '\r' && all[i - 2] == '\n' && all[i - 1] == '\r' && all[i] == '\n')
                    {
                        head = Encoding.ASCII.GetString(all, 0, i - 3);
                        rest = new byte[len - i - 1];
                        Buffer.BlockCopy(all, i + 1, rest, 0, rest.Length);
                        return true;
                    }
                }
            }
            return false;
        }

        private void Route(string target, out int status, out string contentType, out byte[] answer)
        {
            string path = target;
            int q = path.IndexOfAny(new[] { '?', '#' });
            if (q >= 0) path = path.Substring(0, q);
            int scheme = path.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
            {
                int slash = path.IndexOf('/', scheme + 3);
                path = slash >= 0 ? path.Substring(slash) : "/";
            }
            string last = path.Substring(path.LastIndexOf('/') + 1);

            status = 200;
            contentType = "application/octet-stream";
            switch (last)
            {
                case "getserverdatas":
                    contentType = "application/json; charset=utf-8";
                    answer = Encoding.UTF8.GetBytes(ServerDatas());
                    return;
                case "BaseConfig.txt":
                    contentType = "text/plain; charset=utf-8";
                    answer = Encoding.UTF8.GetBytes(Cdn.BaseConfig(baseZip, Core("MainDll.dll"), wordsZip));
                    return;
                case "MainDll.dll.bytes.core":
                case "MainDllTest.dll.bytes.core":
                    answer = Core("MainDll.dll");
                    break;
                case "SecurityDll.dll.core":
                    answer = Core("SecurityDll.dll");
                    break;
                case "GameBaseConfig.zip":
                    contentType = "application/zip";
                    answer = baseZip;
                    return;
                case "GameWordsConfig.zip":
                    contentType = "application/zip";
                    answer = wordsZip;
                    return;
                default:
                    contentType = "image/png";
                    answer = png;
                    return;
            }
            if (answer == null)
            {
                status = 404;
                contentType = "text/plain; charset=utf-8";
                answer = Encoding.UTF8.GetBytes("not found");
            }
        }

        /// <summary>The .core encoding of an assembly in the files directory, cached once read; null if absent.</summary>
        private byte[] Core(string fileName)
        {
            lock (coreCache)
            {
                byte[] b;
                if (coreCache.TryGetValue(fileName, out b)) return b;
                string path = Path.Combine(owner.FilesDir, fileName);
                if (!File.Exists(path)) return null;
                b = Cdn.EncodeCore(File.ReadAllBytes(path));
                coreCache[fileName] = b;
                return b;
            }
        }

        private string ServerDatas()
        {
            string cdn = "http://127.0.0.1:" + Port;
            JsonObject member = new JsonObject
            {
                ["addr"] = "127.0.0.1",
                ["cdnAddr"] = cdn,
                ["iconDownloadAddr"] = cdn + "/icon/download",
                ["iconUploadAddr"] = cdn + "/icon/upload",
                ["name"] = "Local",
                ["port"] = owner.GamePort,
                ["securityDllDownloadAddr"] = cdn + "/SecurityDll.dll",
                ["serverId"] = 1,
                ["status"] = 0,
                ["wasDefaultServer"] = true,
                ["machinePicDownloadAddr"] = cdn + "/machinePic/download",
                ["chatAddr"] = "127.0.0.1",
                ["chatPort"] = owner.ChatPort.ToString(),
            };
            JsonObject root = new JsonObject
            {
                ["error"] = 0,
                ["msg"] = new JsonObject
                {
                    ["version"] = "1.0.0",
                    ["gameLock"] = "0",
                    ["lobbyMembers"] = new JsonArray { member },
                },
            };
            return root.ToJsonString();
        }
    }
}
