/*
 * Fixed-size pools of Worker threads, each pool sharing one WaitableQueue of tasks. Every pool
 * registers itself in a static list, so the static CanShutdown can total queued and running tasks
 * across all pools; it returns true only after RequestStop and when both totals are zero.
 * EnqueueTask ignores new tasks once a stop has been requested.
 */
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  public class WorkerPool
  {
    const int PERFORMANCE_TICKS = 1000;
    static int m_num_pools = 0;
    static List<WorkerPool> m_pools = new List<WorkerPool>();
    static bool m_stop = false;
    public static void RequestStop()
    {
      m_stop = true;
    }

    // Queued and running tasks are returned separately
    public static Boolean CanShutdown(out Int32 QueuedTasks, out Int32 RunningTasks)
    {
      QueuedTasks = 0;
      RunningTasks = 0;

      lock (m_pools)
      {
        foreach (WorkerPool _pool in m_pools)
        {
          QueuedTasks += _pool.m_tasks.Count;
          RunningTasks += (Int32)_pool.m_num_working;
        }
      }

      return (QueuedTasks + RunningTasks == 0 && m_stop);
    }

    // The two counts in the same value
    public static Boolean CanShutdown(out Int32 PendingTasks)
    {
      PendingTasks = 0;

      lock (m_pools)
      {
        foreach (WorkerPool _pool in m_pools)
        {
          PendingTasks += _pool.m_tasks.Count;
          PendingTasks += (Int32)_pool.m_num_working;
        }
      }

      return (PendingTasks == 0 && m_stop);
    }

    /// <summary>
    /// Worker threads update these with Interlocked; m_num_working counts workers currently
    /// executing.
    /// </summary>
    internal long m_num_working;
    internal long m_num_jobs;
    internal long m_sum_tasks;
    string m_name;
    int m_num_workers;
    Worker[] m_workers;
    bool m_batch_update;
    WaitableQueue m_tasks;

    public int AvailableWorkers
    {
      get
      {
        // For example, 4 workers with 1 busy gives 3; DequeueAll uses this value to size batches.
        return m_num_workers - (int)m_num_working;
      }
    }

    TimeSpan[] _tt = new TimeSpan[PERFORMANCE_TICKS + 1];
    int[] _tn = new int[PERFORMANCE_TICKS + 1];
    int _tick = Misc.GetTickCount();

    public void SetTaskStats(int NumTasks, TimeSpan Elapsed)
    {
    }

    public int NumWorkers
    {
      get
      {
        return m_num_workers;
      }
    }
    
    public WorkerPool(String Name, int NumWorkers)
    {
      WorkerPoolCreate(Name, NumWorkers, false);
    }

    public WorkerPool(String Name, int NumWorkers, bool BatchUpdate)
    {
      WorkerPoolCreate(Name, NumWorkers, BatchUpdate);
    }

    private void WorkerPoolCreate(String Name, int NumWorkers, bool BatchUpdate)
    {
      int _idx;

      m_num_pools++;

      m_name = Name;
      m_num_workers = NumWorkers;
      m_workers = new Worker[NumWorkers];
      m_batch_update = BatchUpdate;
      m_tasks = new WaitableQueue();

      for (_idx = 0; _idx < m_num_workers; _idx++)
      {
        // Workers are named "Name-000", "Name-001" and so on; each worker's thread is already
        // running when m_owner is assigned on the next line.
        m_workers[_idx] = new Worker(Name + "-" + _idx.ToString("000"), m_tasks, BatchUpdate);
        m_workers[_idx].m_owner = this;
      }

      lock (m_pools)
      {
        m_pools.Add(this);
      }

      Log.Message(Name + " - Workers: " + NumWorkers + " - BatchUpdate: " + BatchUpdate);
    }

    public void EnqueueTask(Task Task)
    {
      // After RequestStop new tasks are dropped without notice, so the queued count can only
      // shrink and CanShutdown can reach zero.
      if (m_stop)
      {
        return;
      }

      lock (m_tasks)
      {
        m_tasks.Enqueue(Task);
      }
    }
  }
}
