// Stand-in for the game's servers: starts the lobby/CDN HTTP server, the game server and the chat server
// on 127.0.0.1 and keeps one thread-safe log of what they received.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Server
{
    public sealed class GameServers : IDisposable
    {
        private readonly List<string> log = new List<string>();
        private HttpServer http;
        private FrameServer game;
        private FrameServer chat;

        public int HttpPort { get { return http.Port; } }
        public int GamePort { get { return game.Port; } }
        public int ChatPort { get { return chat.Port; } }

        /// <summary>Directory the served assemblies (MainDll.dll, SecurityDll.dll) are read from.</summary>
        public string FilesDir { get; private set; }

        /// <summary>A copy of everything received so far, oldest first.</summary>
        public string[] Log
        {
            get { lock (log) return log.ToArray(); }
        }

        private GameServers() { }

        /// <summary>Starts all three servers; a port of 0 picks a free one. filesDir null: the server's own directory.</summary>
        public static GameServers Start(int httpPort = 0, int gamePort = 0, int chatPort = 0, string filesDir = null)
        {
            GameServers s = new GameServers();
            s.FilesDir = string.IsNullOrEmpty(filesDir) ? AppContext.BaseDirectory : filesDir;
            try
            {
                s.game = new FrameServer("game", gamePort, s.Write);
                s.chat = new FrameServer("chat", chatPort, s.Write);
                s.http = new HttpServer(httpPort, s);
            }
            catch
            {
                s.Stop();
                throw;
            }
            return s;
        }

        /// <summary>Adds a line to the log and writes it to the console.</summary>
        public void Write(string line)
        {
            lock (log) log.Add(line);
            Console.WriteLine(line);
        }

        public void ClearLog()
        {
            lock (log) log.Clear();
        }

        /// <summary>Waits until a log line contains text; true if one did within the timeout.</summary>
        public bool WaitForLog(string text, int timeoutMs = 5000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (true)
            {
                lock (log)
                {
                    foreach (string l in log)
                        if (l.Contains(text)) return true;
                }
                if (sw.ElapsedMilliseconds > timeoutMs) return false;
                Thread.Sleep(10);
            }
        }

        public void Stop()
        {
            if (http != null) http.Stop();
            if (game != null) game.Stop();
            if (chat != null) chat.Stop();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
