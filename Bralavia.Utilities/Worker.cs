/*
 * Each Worker runs its own thread, started in the constructor, that loops taking Task objects from
 * a WaitableQueue shared with the other workers of a WorkerPool. In single mode it runs one task
 * at a time. In batch mode it takes a batch sized by DequeueAll and hands the whole array to the
 * first task's Execute(Task[]). Around each run it updates the owner pool's counters with
 * Interlocked. Task is the base class for work: subclasses override Execute or Execute(Task[]) and
 * OnClean.
 */
using System;
using System.Threading;

namespace Bralavia.Utilities
{
  // ---------------------------------------------------------
  // Purpose: Worker base class
  // ---------------------------------------------------------
  public class Worker
  {
    private WaitableQueue m_work;
    private Boolean m_batch_update;
    private Thread m_thread;
 
    /// <summary>
    /// WorkerPool sets this after the constructor has returned, by which time the thread is already
    /// running.
    /// </summary>
    internal WorkerPool m_owner;

    private void Initialize(String Name, WaitableQueue PendingWorkQueue, Boolean BatchUpdate)
    {
      m_work = PendingWorkQueue;
      m_batch_update = BatchUpdate;
      m_thread = new Thread(new ThreadStart(Main));
      m_thread.Name = Name;
      // The thread runs Main as soon as it is started here, so a new Worker begins consuming
      // without further calls.
      m_thread.Start();
    } // Initialize

    public Worker(String Name, WaitableQueue PendingWorkQueue, bool BatchUpdate)
    {
      Initialize(Name, PendingWorkQueue, BatchUpdate);
    } // New

    public Worker(String Name, WaitableQueue PendingWorkQueue)
    {
      Initialize(Name, PendingWorkQueue, false);
    } // New

    public Worker(WaitableQueue PendingWorkQueue)
    {
      Initialize("Worker", PendingWorkQueue, false);
    } // New

    public void Start()
    {

    } // Start
    
    protected void Main()
    {
      Int32 _start_tick = Tools.GetTickCount();
      System.Threading.Thread.Sleep(2*1000);
      try
      {
        try
        {
          // Thread affinity is requested for the life of the loop and ended in the finally block;
          // a failure to request it is ignored.
          System.Threading.Thread.BeginThreadAffinity();
        }
        catch
        {}
        // Both loops never exit, so the finally block below runs only if an exception escapes. An
        // exception thrown by a task is dropped and the worker goes on with the next one.
        if (m_batch_update)
        {
          while (true)
          {
            Task[] _batch_task;
            TimeSpan _elapsed;
            Object[] _tasks_objs;
            Int32 _num_tasks;

            _tasks_objs = null;
            // Blocks until at least one item is available and returns a batch sized from the
            // owner's free workers.
            _tasks_objs = m_work.DequeueAll(m_owner);

            _num_tasks = (_tasks_objs != null) ? _tasks_objs.Length : 0;
            _elapsed = new TimeSpan(0);

            if (m_owner != null)
            {
              // Marks one more running worker and one more job, and adds the number of tasks
              // carried; GetStatusString reports these counters.
              System.Threading.Interlocked.Increment(ref m_owner.m_num_working);
              System.Threading.Interlocked.Increment(ref m_owner.m_num_jobs);
              System.Threading.Interlocked.Add(ref m_owner.m_sum_tasks, _num_tasks);
            }

            if (_tasks_objs != null && _tasks_objs.Length > 0)
            {
              _batch_task = new Task[_tasks_objs.Length];
              for (Int32 _i = 0; _i < _tasks_objs.Length; _i++)
              {
                Task _task;

                _task = (Task)_tasks_objs[_i];
                _tasks_objs[_i] = null;
                _batch_task[_i] = _task;

                _task = null;
              }
              _tasks_objs = null;

              Task _firstWorkTask;

              // Only the first task's methods are called: BeforeExecute(Task[]) prepares each
              // task, and the first task's Execute(Task[]) override receives the whole batch.
              _firstWorkTask = _batch_task[0];

              _elapsed = Performance.GetTickCount();

              try
              {
                _firstWorkTask.BeforeExecute(_batch_task);

                _firstWorkTask.Execute(_batch_task);
              }
              catch
              {
              }

              // The elapsed time covers BeforeExecute and Execute of the batch but not the
              // cleanup, and stays zero when the batch is empty.
              _elapsed = Performance.GetElapsedTicks(_elapsed);


              for (Int32 _i = 0; _i < _batch_task.Length; _i++)
              {
                Task _Task;

                _Task = _batch_task[_i];
                _batch_task[_i] = null;
                _Task.Clean();
              }
              _batch_task = null;

            }
            if (m_owner != null)
            {
              System.Threading.Interlocked.Decrement(ref m_owner.m_num_working);
              m_owner.SetTaskStats(_num_tasks, _elapsed);
            }
          }
        }
        else
        {



          while (true)
          {
            Task _workTask;

            _workTask = (Task)m_work.Dequeue();

            if (m_owner != null)
            {
              System.Threading.Interlocked.Increment(ref m_owner.m_num_working);
            }

            try
            {
              _workTask.BeforeExecute();

              _workTask.Execute();
            }
            catch
            {
            }

            if (m_owner != null)
            {
              System.Threading.Interlocked.Decrement(ref m_owner.m_num_working);
            }
            // Clean runs after the working count is decremented, so a task being cleaned is not
            // counted as running.
            _workTask.Clean();
          }
        }
      }
      finally
      {
        try
        {
          System.Threading.Thread.EndThreadAffinity();
        }
        catch
        {
        }
      }
    }

  } // Worker

  public delegate void WorkerTaskExecutedEventHandler(Task Task);

  // ---------------------------------------------------------
  // Purpose: Base Worker Task class - Template pattern
  // ---------------------------------------------------------
  public class Task
  {
    protected Worker m_worker;
    protected Int32 CreatorThreadId;
    protected Int32 ExecutorThreadId;
    protected Int32 CleanerThreadId;

    public Task()
    {
      // Records the constructing thread; ExecutorThreadId and CleanerThreadId are filled in later
      // by BeforeExecute and Clean.
      CreatorThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
    }

    # region  Internals

    internal void SetWorker(Worker Worker)
    {
      m_worker = Worker;
    }


    # endregion  Internals

    public void BeforeExecute()
    {
      // Zero means not yet recorded, so if the task is prepared again, only the first thread is
      // kept.
      if (ExecutorThreadId == 0)
      {
        ExecutorThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
      }
    }

    // PURPOSE: Handle multiple tasks in a single call
    public void BeforeExecute(Task[] Tasks)
    {
      if (Tasks == null)
      {
        return;
      }

      // Each task of a batch is prepared by its own single-task BeforeExecute; a null array is
      // ignored.
      for (Int32 _i = 0; _i < Tasks.Length; _i++)
      {

        Tasks[_i].BeforeExecute();
      }
    }

    public virtual void Execute()
    {
    }

    //PURPOSE: Handle multiple tasks in a single call
    public virtual void Execute(Task[] Tasks)
    {

    }

    public void Clean()
    {
      if (CleanerThreadId == 0)
      {
        CleanerThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
      }

      OnClean();

      m_worker = null;

    }

    public virtual void OnClean()
    {
    }
  }
}
