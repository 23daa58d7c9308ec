/*
 * Checks two runtime pieces against the real game types. A login message written by the game
 * socket onto a loopback TCP connection is read raw on the server end and parsed back by GetMsg. A
 * coroutine-backed Task is driven frame by frame through start, pause, resume, stop and delayed
 * start. Scene.New resets the shared scene first, so the singletons and the frame clock start
 * fresh.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

public class BuildTests
{
    [Fact]
    public void GameSocketFrameIsReadBackByGetMsg()
    {
        Scene.New();
        GameSocketManager manager = GameSocketManager.Instance;
        string text = "{\"a\":\"坦克\"}";
        int size = Encoding.UTF8.GetByteCount(text);
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using (Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
        {
            // The client connects before AcceptSocket is called, so the accept returns at once
            // with the matching server-side socket.
            client.Connect((IPEndPoint)listener.LocalEndpoint);
            using (Socket server = listener.AcceptSocket())
            {
                // The connected raw socket is handed to the manager's client wrapper, so SendMsg
                // writes straight onto this loopback connection.
                manager.clientSocket.client = client;
                manager.clientSocket.SendMsg(text, SocketMsgType.LOGIN, null);
                // The frame size is 2 + 6 + the UTF-8 payload. This JSON has eight one-byte
                // characters and two three-byte ones, so size is 14, the frame is 22 bytes and
                // msgLength should be 20.
                byte[] frame = new byte[2 + 6 + size];
                // Receive can return fewer bytes than asked for, so the loop keeps reading at the
                // current offset until the whole frame is in.
                int read = 0;
                while (read < frame.Length) read += server.Receive(frame, read, frame.Length - read, SocketFlags.None);

                Message msg = manager.GetMsg(frame);

                Assert.Equal(6 + size, msg.msgLength);
                Assert.Equal(SocketMsgType.LOGIN, msg.msgType);
                // A fresh manager numbers its first message 1.
                Assert.Equal(1, msg.msgId);
                Assert.Equal(text, msg.receiveData);
            }
        }
        listener.Stop();
    }

    [Fact]
    public void TaskRunsOverFramesPausesResumesStopsAndHandsOnItsParas()
    {
        Scene.New();
        new GameObject("Root").AddComponent<MonoManager>();
        List<int> steps = new List<int>();
        string finished = null;
        // The Task wraps the enumerator, a finish callback and the paras passed to that callback,
        // so the callback should receive "done" when the enumerator ends.
        Task task = new Task(Count(steps), paras => finished = paras, "done");
        task.Start();
        Scene.Frames(2);
        int beforePause = steps.Count;
        // Only a lower bound is checked, because the exact count depends on whether the first step
        // runs during Start itself.
        Assert.True(beforePause >= 2);

        task.Pause();
        Scene.Frames(3);
        Assert.True(task.isPaused);
        // While paused, three more frames must add no steps.
        Assert.Equal(beforePause, steps.Count);

        task.Resume();
        Scene.Frames(20);
        // After Resume, twenty frames are enough for the five-step enumerator to finish and the
        // callback to fire.
        Assert.Equal(5, steps.Count);
        Assert.Equal("done", finished);
        Assert.False(task.isRunning);

        List<int> stopped = new List<int>();
        Task second = new Task(Count(stopped));
        second.Start();
        second.Stop();
        Scene.Frames(5);
        Assert.True(second.isStopped);
        // Stop comes straight after Start, so at most one step may already have run.
        Assert.True(stopped.Count <= 1);

        List<int> delayed = new List<int>();
        Task third = new Task(Count(delayed));
        // A delayed start that is stopped before its 0.1 seconds pass must run nothing. The second
        // DelayStart then runs the same task through all five steps.
        third.state.DelayStart(0.1f);
        third.Stop();
        Scene.Frames(10);
        Assert.Empty(delayed);
        third.state.DelayStart(0.1f);
        Scene.Frames(20);
        Assert.Equal(5, delayed.Count);
    }

    /// <summary>
    /// Adds 0 to 4 to the list, yielding null after each one so every step takes one frame.
    /// </summary>
    static IEnumerator Count(List<int> steps)
    {
        for (int i = 0; i < 5; i++)
        {
            steps.Add(i);
            yield return null;
        }
    }
}
