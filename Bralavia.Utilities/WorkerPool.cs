/*
 * A WorkerPool creates a fixed number of Workers that share one WaitableQueue and registers itself
 * in a static list of pools. Workers update its m_num_working, m_num_jobs and m_sum_tasks counters
 * with Interlocked. AvailableWorkers derives the count of free workers from these counters for
 * batch sizing, and GetStatusString and CanShutdown read them across the registered pools.
 * RequestStop sets a flag shared by all pools: after it, EnqueueTask drops new tasks, and
 * CanShutdown reports true once no pool has queued or running tasks.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace Bralavia.Utilities
{
  // ---------------------------------------------------------
  // Purpose: Worker interface
  // ---------------------------------------------------------
  public interface ITask
  {
    void Execute(); // Pure virtual
  } // InterfaceTask

  // ---------------------------------------------------------
  // Purpose: Worker pool class 
  // ---------------------------------------------------------
  public class WorkerPool
  {
    private static int m_num_pools = 0;
    private static List<WorkerPool> m_pools = new List<WorkerPool>();
    /// <summary>
    /// Shared by every pool; no member resets it once RequestStop has set it.
    /// </summary>
    private static bool m_stop = false;

    internal long m_num_working;
    internal long m_num_jobs;
    internal long m_sum_tasks;

    private TimeSpan[] _tt = new TimeSpan[1001];
    private Int32[] _tn = new Int32[1001];
    private Int32 _tick = Tools.GetTickCount();

    private String m_name;
    private Int32 m_num_workers;
    private Worker[] m_workers;
    private Boolean m_batch_update;
    private WaitableQueue m_tasks;

    public static void RequestStop()
    {
      m_stop = true;
    }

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

      // True only after RequestStop and when the sums over all pools are zero; with 3 queued and 1
      // running in total, it returns false with QueuedTasks 3 and RunningTasks 1.
      return (QueuedTasks + RunningTasks) == 0 && m_stop;
    }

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

      return PendingTasks == 0 && m_stop;
    }

    /// <summary>
    /// One line per pool: name, workers, tasks running, tasks queued and jobs done (the counters are
    /// read without locks, so they are approximate).
    /// </summary>
    public static String GetStatusString()
    {
      System.Text.StringBuilder _sb;

      _sb = new System.Text.StringBuilder();
      _sb.Append("WorkerPools: " + m_num_pools.ToString());

      lock (m_pools)
      {
        foreach (WorkerPool _pool in m_pools)
        {
          _sb.AppendLine();
          _sb.AppendFormat("  {0}: Workers={1}, Running={2}, Queued={3}, Jobs={4}, Tasks={5}",
                           _pool.m_name, _pool.m_num_workers, _pool.m_num_working, _pool.m_tasks.Count,
                           _pool.m_num_jobs, _pool.m_sum_tasks);
        }
      }

      return _sb.ToString();
    } // GetStatusString

    public Int32 AvailableWorkers
    {
      // Configured workers minus those inside a run; 8 workers with 3 running gives 5.
      get { return (Int32)(m_num_workers - m_num_working); }
    }

    public void SetTaskStats(Int32 NumTasks, TimeSpan Elapsed)
    {
    }

    /// <summary>
    /// Number of workers that the pool contains
    /// </summary>
    public Int32 NumWorkers
    {
      get { return m_num_workers; }
    }
    // ---------------------------------------------------------

    //
    // Purpose: Worker pool constructor
    //
    public WorkerPool(string Name, int NumWorkers)
    {
      WorkerPoolCreate(Name, NumWorkers, false);
    }

    public WorkerPool(string Name, int NumWorkers, bool BatchUpdate)
    {
      WorkerPoolCreate(Name, NumWorkers, BatchUpdate);
    }

    private void WorkerPoolCreate(String Name, int NumWorkers, bool BatchUpdate)
    {
      Int32 _index;

      m_num_pools++;

      m_name = Name;
      m_num_workers = NumWorkers;
      m_workers = new Worker[NumWorkers];
      m_batch_update = BatchUpdate;
      m_tasks = new WaitableQueue();

      // Each worker's thread is already running when m_owner is assigned; names take the form
      // Name-000, Name-001 and so on.
      for (_index = 0; _index < m_num_workers; _index++)
      {
        m_workers[_index] = new Worker(Name + "-" + _index.ToString("000"),
                                       m_tasks, BatchUpdate);
        m_workers[_index].m_owner = this;
      }

      // Registration makes the pool visible to the static status and shutdown methods.
      lock (m_pools)
      {
        m_pools.Add(this);
      }
    } // New

    public void EnqueueTask(Task Task)
    {
      if (m_stop)
      {
        return;
      }

      try
      {
        // This locks the WaitableQueue object itself, which is a different lock from the inner
        // queue that Enqueue takes.
        Monitor.Enter(m_tasks);
        m_tasks.Enqueue(Task);
      }
      finally
      {
        Monitor.Exit(m_tasks);
      }
    } // EnqueueTask
  } // WorkerPool
}
