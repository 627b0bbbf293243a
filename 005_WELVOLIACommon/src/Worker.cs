/*
 * A worker owns one thread, started in its constructor, that takes Task objects from a shared
 * WaitableQueue and runs them forever. In single mode it dequeues one task at a time and calls
 * Execute(); in batch-update mode it takes a batch through DequeueAll and hands the whole array to
 * the first task's Execute(Task[]). When m_owner is set, the thread keeps the owning pool's busy,
 * job and task counters current with Interlocked calls.
 */
using System;
using System.Threading;

namespace WELVOLIA.Common
{
  public delegate void WorkerTaskExecutedEventHandler(Task Task);

  public class Worker
  {
    WaitableQueue m_work;
    bool m_batch_update;
    Thread m_thread;
    internal WorkerPool m_owner;

    /// <summary>
    /// The thread starts here, so it is already running when the constructor returns; Start has no
    /// body.
    /// </summary>
    private void Initialize(String Name, WaitableQueue PendingWorkQueue, bool BatchUpdate)
    {
      m_work = PendingWorkQueue;
      m_batch_update = BatchUpdate;
      m_thread = new Thread(Main);
      m_thread.Name = Name;
      m_thread.Start();
    } // Initialize

    public Worker(String Name, WaitableQueue PendingWorkQueue, bool BatchUpdate)
    {
      Initialize(Name, PendingWorkQueue, BatchUpdate);
    }

    public Worker(String Name, WaitableQueue PendingWorkQueue)
    {
      Initialize(Name, PendingWorkQueue, false);
    }

    public Worker(WaitableQueue PendingWorkQueue)
    {
      Initialize("Worker", PendingWorkQueue, false);
    }

    public void Start()
    {
    }

    protected void Main()
    {
      TimeSpan _span;

      Misc.GetTickCount();

      // Wait for the first execution.
      Thread.Sleep((int)2 * 1000);

      try
      {
        // Notify the host that the code depends on the identity of the physical thread
        try
        {
          Thread.BeginThreadAffinity();
        }
        catch { ; }

        // Batch-Update thread?
        if (m_batch_update)
        {
          Task[] _tasks;

          while (true)
          {
            object[] _obj_items;

            // m_owner is the pool whose free-worker count sizes the batch.
            _obj_items = m_work.DequeueAll(m_owner);

            _span = new TimeSpan(0);

            if (m_owner != null)
            {
              // These counters rise before Execute and m_num_working falls after it, so
              // AvailableWorkers and WorkerPool.CanShutdown count the batch as running in between.
              Interlocked.Increment(ref m_owner.m_num_working);
              Interlocked.Increment(ref m_owner.m_num_jobs);
              Interlocked.Add(ref m_owner.m_sum_tasks, _obj_items.Length);
            }
  
            if (_obj_items != null && _obj_items.Length > 0)
            {
              Int32 _index;
              Task _task;

              _index = 0;
              _tasks = new Task[_obj_items.Length];
              // Each item is cast to Task; any other type throws InvalidCastException.
              foreach (Task _t in _obj_items)
              {
                _tasks[_index] = _t;
                _index++;
              }

              // Only the first task's Execute(Task[]) runs, and it receives every task in the
              // batch, itself included at index 0.
              _task = _tasks[0];

              _span = Performance.GetTickCount();
              // No catch surrounds this call, so an exception here leaves the loop and the thread
              // ends after the finally.
              _task.Execute(_tasks);
              _span = Performance.GetElapsedTicks(_span);
            }

            if (m_owner != null)
            {
              Interlocked.Decrement(ref m_owner.m_num_working);
              m_owner.SetTaskStats(_obj_items.Length, _span);
            }
          }
        }
        else
        {
          while (true)
          {
            Task _task;

            _task = (Task)m_work.Dequeue();

            if (m_owner != null)
            {
              Interlocked.Increment(ref m_owner.m_num_working);
            }

            // An exception from a task does not end this worker's thread; the busy count is
            // still decremented.
            try
            {
              _task.Execute();
            }
            catch (Exception)
            {
            }

            if (m_owner != null)
            {
              Interlocked.Decrement(ref m_owner.m_num_working);
            }
          }
        }
      }
      finally
      {
        try
        {
          // Pairs with BeginThreadAffinity above; failures of either call are ignored.
          Thread.EndThreadAffinity();
        }
        catch { ; }
      }
    }
  }
}
