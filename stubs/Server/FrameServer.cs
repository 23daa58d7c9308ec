// Stand-in for the game's servers: the game server and the chat server over TCP.
// Frames both ways: Int16 length (big-endian) = 6 + payload length, Int16 message type (big-endian),
// Int32 message id (big-endian), then the UTF-8 JSON payload; a frame is length + 2 bytes long.
// Answers (same type as the request, the request's id; heartbeats use id -1; never an empty payload):
//   HEART_BEAT (2) / CHATSERVER_HEART_BEAT (101): {"msg":"pong"}
//   TIME (3) / CHATSERVER_TIME (102): the TimerChecker fields, count 1 (the client's second step, which reads
//     readServer and writeServer) and writeServer/readServer = Unix ms now (JSON numbers past Int32, read as long)
//   LOGIN (5): {"result":0,"jsessionId":<request's>,"username":<request's>}
//   DISCONNECTED (1) / CHATSERVER_DISCONNECTED_CHAT (103): {"msg":"bye"}, then the connection is closed
// Test hooks, on a frame of any other type, by its payload:
//   {"cmd":"split"}  one answer frame {"cmd":"split","ok":1} written in two writes ~50 ms apart
//   {"cmd":"merge"}  two answer frames {"part":1} and {"part":2} written in one write
//   {"cmd":"error","code":N}  a short answer {"error":N}
//   {"cmd":"close"}  answer DISCONNECTED (type 1, {"msg":"bye"}), then close the connection
// Any other frame: answered on its type with {"echo":<payload>} (the payload as JSON, or as a string if it is not JSON).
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
    internal sealed class FrameServer
    {
        public const short DISCONNECTED = 1;
        public const short HEART_BEAT = 2;
        public const short TIME = 3;
        public const short LOGIN = 5;
        public const short CHATSERVER_HEART_BEAT = 101;
        public const short CHATSERVER_TIME = 102;
        public const short CHATSERVER_DISCONNECTED_CHAT = 103;

        private readonly string name;
        private readonly Action<string> log;
        private readonly TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private volatile bool stopped;

        public int Port { get; private set; }

        public FrameServer(string name, int port, Action<string> log)
        {
            this.name = name;
            this.log = log;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread t = new Thread(AcceptLoop) { IsBackground = true, Name = name + " accept" };
            t.Start();
        }

        public void Stop()
        {
            stopped = true;
            try { listener.Stop(); } catch { }
            lock (clients)
            {
                foreach (TcpClient c in clients) c.Close();
                clients.Clear();
            }
        }

        private void AcceptLoop()
        {
            while (!stopped)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); }
                catch { break; }
                c.NoDelay = true;
                lock (clients) clients.Add(c);
                log(name + ": connected " + c.Client.RemoteEndPoint);
                Thread t = new Thread(() => Serve(c)) { IsBackground = true, Name = name + " client" };
                t.Start();
            }
        }

        private void Serve(TcpClient c)
        {
            try
            {
                NetworkStream s = c.GetStream();
                byte[] chunk = new byte[4096];
                List<byte> buf = new List<byte>();
                bool open = true;
                while (open && !stopped)
                {
                    int n = s.Read(chunk, 0, chunk.Length);
                    if (n <= 0) break;
                    for (int i = 0; i < n; i++) buf.Add(chunk[i]);
                    while (open && buf.Count >= 2)
                    {
                        int len = (short)((buf[0] << 8) | buf[1]);
                        if (len < 6)
                        {
                            log(name + ": bad frame length " + len + ", closing");
                            open = false;
                            break;
                        }
                        if (buf.Count < len + 2) break;
                        byte[] frame = buf.GetRange(0, len + 2).ToArray();
                        buf.RemoveRange(0, len + 2);
                        short type = (short)((frame[2] << 8) | frame[3]);
                        int id = (frame[4] << 24) | (frame[5] << 16) | (frame[6] << 8) | frame[7];
                        string payload = Encoding.UTF8.GetString(frame, 8, len - 6);
                        log(name + ": got type " + type + " id " + id + " payload " + payload);
                        open = Answer(s, type, id, payload);
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            finally
            {
                lock (clients) clients.Remove(c);
                c.Close();
                if (!stopped) log(name + ": closed");
            }
        }

        /// <summary>Answers one frame; false when the connection is to be closed.</summary>
        private bool Answer(NetworkStream s, short type, int id, string payload)
        {
            JsonNode req = null;
            try { req = JsonNode.Parse(payload); } catch (Exception) { }
            JsonObject obj = req as JsonObject;

            switch (type)
            {
                case HEART_BEAT:
                case CHATSERVER_HEART_BEAT:
                    Send(s, Frame(type, -1, "{\"msg\":\"pong\"}"));
                    return true;
                case TIME:
                case CHATSERVER_TIME:
                    {
                        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                        JsonObject t = new JsonObject
                        {
                            ["count"] = 1,
                            ["writeServer"] = now,
                            ["readServer"] = now,
                            ["readClient"] = 0,
                            ["writeClient"] = 0,
                        };
                        Send(s, Frame(type, id, t.ToJsonString()));
                        return true;
                    }
                case LOGIN:
                    {
                        JsonObject r = new JsonObject
                        {
                            ["result"] = 0,
                            ["jsessionId"] = obj != null && obj["jsessionId"] != null ? obj["jsessionId"].DeepClone() : null,
                            ["username"] = obj != null && obj["username"] != null ? obj["username"].DeepClone() : null,
                        };
                        Send(s, Frame(type, id, r.ToJsonString()));
                        return true;
                    }
                case DISCONNECTED:
                case CHATSERVER_DISCONNECTED_CHAT:
                    Send(s, Frame(type, id, "{\"msg\":\"bye\"}"));
                    return false;
            }

            string cmd = null;
            if (obj != null && obj["cmd"] is JsonValue v && v.TryGetValue(out string cs)) cmd = cs;
            switch (cmd)
            {
                case "split":
                    {
                        byte[] f = Frame(type, id, "{\"cmd\":\"split\",\"ok\":1}");
                        int half = f.Length / 2;
                        s.Write(f, 0, half);
                        s.Flush();
                        Thread.Sleep(50);
                        s.Write(f, half, f.Length - half);
                        s.Flush();
                        return true;
                    }
                case "merge":
                    {
                        byte[] a = Frame(type, id, "{\"part\":1}");
                        byte[] b = Frame(type, id, "{\"part\":2}");
                        byte[] both = new byte[a.Length + b.Length];
                        Buffer.BlockCopy(a, 0, both, 0, a.Length);
                        Buffer.BlockCopy(b, 0, both, a.Length, b.Length);
                        Send(s, both);
                        return true;
                    }
                case "error":
                    {
                        JsonNode code = obj["code"] != null ? obj["code"].DeepClone() : JsonValue.Create(-1);
                        Send(s, Frame(type, id, new JsonObject { ["error"] = code }.ToJsonString()));
                        return true;
                    }
                case "close":
                    Send(s, Frame(DISCONNECTED, id, "{\"msg\":\"bye\"}"));
                    return false;
            }

            JsonObject echo = new JsonObject { ["echo"] = req != null ? req : JsonValue.Create(payload) };
            Send(s, Frame(type, id, echo.ToJsonString()));
            return true;
        }

        private static void Send(NetworkStream s, byte[] bytes)
        {
            s.Write(bytes, 0, bytes.Length);
            s.Flush();
        }

        /// <summary>Builds one frame: Int16 length, Int16 type, Int32 id (all big-endian), UTF-8 payload.</summary>
        public static byte[] Frame(short type, int id, string payload)
        {
            byte[] p = Encoding.UTF8.GetBytes(payload);
            int len = 6 + p.Length;
            if (len > short.MaxValue) throw new ArgumentException("payload too long for an Int16 frame length");
            byte[] f = new byte[len + 2];
            f[0] = (byte)(len >> 8); f[1] = (byte)len;
            f[2] = (byte)(type >> 8); f[3] = (byte)type;
            f[4] = (byte)(id >> 24); f[5] = (byte)(id >> 16); f[6] = (byte)(id >> 8); f[7] = (byte)id;
            Buffer.BlockCopy(p, 0, f, 8, p.Length);
            return f;
        }
    }
}
