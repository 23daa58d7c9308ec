/*
 * Task is a handle around TaskManager.TaskCore, which runs an IEnumerator one step at a time
 * inside a coroutine so it can be paused, resumed or stopped. The coroutine runs on a lazily
 * created TaskManager object named "MyThread". When the enumerator ends or Stop is called, any
 * finish handlers are invoked, FinishHandlerForPars receiving the paras string. Creating a core
 * does not run it: Start or DelayStart must be called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public delegate void FinishHandler();


public class Task
{
    /// <summary>
    /// Null only after the parameterless constructor, which is why every member checks for null
    /// before using it.
    /// </summary>
    public TaskManager.TaskCore state;
    public Task()
    {

    }
    public Task(IEnumerator ie)
    {
        state = TaskManager.CreateTask(ie);
    }

    public Task(IEnumerator ie, FinishHandler handler)
    {
        state = TaskManager.CreateTask(ie, handler);
    }

    public Task(IEnumerator ie, FinishHandlerForPars handler, string paras)
    {
        state = TaskManager.CreateTask(ie, handler);
        // Stored on the core and handed to the handler when the wrapper finishes.
        state.paras = paras;
    }

    public bool isRunning
    {
        get
        {
            return state != null && state.isRunning;
        }
    }

    public bool isStopped
    {
        get
        {
            return state != null && state.isStopped;
        }
    }

    public bool isPaused
    {
        get
        {
            return state != null && state.isPaused;
        }
    }

    public void Start()
    {
        if (state != null)
            state.Start();
    }

    public void Stop()
    {
        if (state != null)
            state.Stop();
    }

    public void Pause()
    {
        if (state != null)
            state.Pause();
    }

    public void Resume()
    {
        if (state != null)
            state.Resume();
    }

    /// <summary>
    /// The old core is replaced but not stopped, so if it was started it keeps running with no
    /// handle left to reach it.
    /// </summary>
    public void SetState(System.Collections.IEnumerator ie)
    {
        state = TaskManager.CreateTask(ie);
    }

    public void SetState(System.Collections.IEnumerator ie, FinishHandler handler)
    {
        state = TaskManager.CreateTask(ie, handler);
    }

}

public class TaskManager : MonoBehaviour
{
    public static TaskManager Instance;


    /// <summary>
    /// All three overloads share this lazy setup. The new object is parented to the parent of
    /// MonoManager.Ins's transform, which puts it at the scene root when that parent is null.
    /// </summary>
    public static TaskManager.TaskCore CreateTask(IEnumerator ie, FinishHandler handler)
    {
        if (Instance == null)
        {
            GameObject obj = new GameObject("MyThread");
            Instance = obj.AddComponent<TaskManager>();
            obj.transform.parent = MonoManager.Ins.transform.parent;
        }

        return new TaskManager.TaskCore(ie, handler);
    }

    public static TaskManager.TaskCore CreateTask(IEnumerator ie)
    {
        if (Instance == null)
        {
            GameObject obj = new GameObject("MyThread");
            Instance = obj.AddComponent<TaskManager>();
            obj.transform.parent = MonoManager.Ins.transform.parent;
        }

        return new TaskManager.TaskCore(ie);
    }

    public static TaskManager.TaskCore CreateTask(IEnumerator ie, FinishHandlerForPars handler)
    {
        if (Instance == null)
        {
            GameObject obj = new GameObject("MyThread");
            Instance = obj.AddComponent<TaskManager>();
            obj.transform.parent = MonoManager.Ins.transform.parent;
        }

        return new TaskManager.TaskCore(ie, handler);
    }

    public class TaskCore
    {
        /// <summary>
        /// Wrapper keeps looping while this flag is true, and Stop or the end of the enumerator
        /// clears it.
        /// </summary>
        private bool running;

        private bool pause;

        /// <summary>
        /// Checked after the DelayStart wait so that a Stop during the delay cancels the start.
        /// </summary>
        private bool stoped;

        public event FinishHandler finishHandler;

        public event FinishHandlerForPars finishHandlerForPars;

        public string paras = string.Empty;

        private IEnumerator coroutine;

        public TaskCore(IEnumerator ie)
        {
            coroutine = ie;
        }

        public TaskCore(IEnumerator ie, FinishHandler handler)
        {
            coroutine = ie;
            this.finishHandler = handler;
        }

        public TaskCore(IEnumerator ie, FinishHandlerForPars handler)
        {
            coroutine = ie;
            this.finishHandlerForPars = handler;
        }

        public bool isRunning
        {
            get { return running; }
        }

        public bool isPaused
        {
            get { return pause; }
        }

        public bool isStopped
        {
            get { return stoped; }
        }

        /// <summary>
        /// Every coroutine is started on TaskManager.Instance, so the task lives only as long as
        /// that component.
        /// </summary>
        public void Start()
        {
            running = true;
            pause = false;
            stoped = false;

            TaskManager.Instance.StartCoroutine(Wrapper());
        }

        /// <summary>
        /// The running flag stays false until the delay elapses, so isRunning reports false during
        /// the wait.
        /// </summary>
        public void DelayStart(float delayTime)
        {
            stoped = false;
            TaskManager.Instance.StartCoroutine(ExcDelayStart(delayTime));
        }

        IEnumerator ExcDelayStart(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            if (stoped)
                yield break;

            running = true;
            pause = false;
            stoped = false;

            TaskManager.Instance.StartCoroutine(Wrapper());
        }

        /// <summary>
        /// Wrapper sees the cleared flag only after the step it is currently yielding completes.
        /// The finish handlers still run after a stop.
        /// </summary>
        public void Stop()
        {
            running = false;
            pause = false;
            stoped = true;
        }

        public void Pause()
        {
            pause = true;
        }

        public void Resume()
        {
            pause = false;
        }

        private IEnumerator Wrapper()
        {
            // While paused, each frame yields null without advancing the enumerator. Otherwise it
            // takes one step and yields that step's Current, so nested instructions such as
            // WaitForSeconds are honoured by Unity.
            while (running)
            {
                if (pause)
                {
                    pause = true;
                    yield return null;
                }
                else
                {
                    pause = false;
                    if (coroutine != null && coroutine.MoveNext())
                    {
                        yield return coroutine.Current;
                    }
                    else
                    {
                        running = false;
                    }
                }
            }
            // Both handlers run whether the enumerator finished normally or Stop ended the loop.
            if (finishHandler != null)
                finishHandler();

            if (finishHandlerForPars != null)
                finishHandlerForPars(paras);
        }

    }

}
