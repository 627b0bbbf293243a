/*
 * A thread-safe FIFO of objects: every operation locks the inner Queue, and an AutoResetEvent
 * tells waiting consumers that items may be present. Enqueue adds an item and sets the event. Each
 * consumer waits on the event and takes items under the lock. In its finally block it sets the
 * event again if items remain, so the next waiter also wakes, or resets it if the queue is empty.
 * A wake-up can find the queue already drained by another consumer, so the consumer loops recheck
 * Count and wait again.
 */
using System;
using System.Collections;
using System.Threading;

namespace Bralavia.Utilities
{
  // ---------------------------------------------------------
  // Purpose: Waitable queue class
  // ---------------------------------------------------------
  public class WaitableQueue
  {
    private Queue m_queue;
    private AutoResetEvent m_data_available;

    public WaitableQueue()
    {
      m_queue = new Queue();
      m_data_available = new AutoResetEvent(false);
    } // New

    public Object Dequeue()
    {
      Object _obj;

      // With a -1 timeout the inner call waits indefinitely, so this returns only after an item
      // was taken.
      while (!Dequeue(out _obj, -1))
      {
        System.Threading.Thread.Sleep(10);
      }

      return _obj;
    } // Dequeue

    // Clear the queue
    public void Clear()
    {
      try
      {
        Monitor.Enter(m_queue);
        m_queue.Clear();
      }
      finally
      {
        Monitor.Exit(m_queue);
      }
    } // Clear

    public Boolean Dequeue(out Object Item, Int32 Timeout)
    {
      Boolean _rc;
      Int32 _start;
      Int32 _remaining;

      Item = null;
      _start = Tools.GetTickCount();

      while (true)
      {
        if (Timeout == -1)
        {
          _remaining = -1;
        }
        else
        {
          // The remaining time is recomputed from the start on each pass, so rechecks after an
          // empty wake-up do not stretch the total wait; with Timeout 500 and 200 ms spent, the
          // next wait is 300 ms, never below 0.
          _remaining = Timeout - (Int32)Tools.GetElapsedTicks(_start);
          _remaining = Math.Max(0, _remaining);
        }

        if (!m_data_available.WaitOne(_remaining))
        {
          return false;
        }

        try
        {
          Monitor.Enter(m_queue);

          if (m_queue.Count == 0)
          {
            // Another consumer took the item first; continue still runs the finally block, which
            // resets the event and releases the lock.
            continue;
          }

          Item = m_queue.Dequeue();
          _rc = true;

          break;
        }
        finally
        {
          if (m_queue.Count == 0)
          {
            m_data_available.Reset();
          }
          else
          {
            m_data_available.Set();
          }

          Monitor.Exit(m_queue);
        }
      }

      return _rc;
    } // Dequeue

    // Batch update dequeue
    public Object[] DequeueAll(WorkerPool Pool)
    {
      Object[] _rc;

      while (true)
      {
        if (!m_data_available.WaitOne())
        {
          System.Threading.Thread.Sleep(100);

          continue;
        }

        try
        {
          Monitor.Enter(m_queue);

          if (m_queue.Count == 0)
          {
            continue;
          }

          // Attempt to equalize the workload: if we have MANY pending tasks to be performed and there are
          // ONLY a few workers available or working on them, don't allow one worker perform a very long job
          // while the others are idling doing nothing - just restrict the number of tasks that it can dequeue
          // at the same time so the other workers will work too.
          Int32 _available_workers;
          Int32 _new_length;
          Int32 _index;

          _available_workers = Pool.AvailableWorkers;
          // AvailableWorkers is zero or below while every worker is busy, so it is raised to 1 to
          // keep the division valid.
          if (_available_workers <= 0)
          {
            _available_workers = 1;
          }

          // The batch is the ceiling of Count over free workers, but at least min(10, Count): 100
          // queued with 4 free gives 25, 12 queued with 4 free gives 10 and leaves 2, and 5 queued
          // gives all 5.
          _new_length = (m_queue.Count + _available_workers - 1) / _available_workers;
          _new_length = Math.Max(Math.Min(10, m_queue.Count), _new_length);

          // all items?
          if (m_queue.Count > _new_length)
          {
            _rc = new Object[_new_length];

            for (_index = 0; _index < _new_length; _index++)
            {
              _rc[_index] = m_queue.Dequeue();
            }
          }
          else
          {
            // When the batch covers the whole queue, it is copied out and the queue is emptied in
            // one step.
            _rc = m_queue.ToArray();
            m_queue.Clear();
          }

          break;
        }
        finally
        {

          if (m_queue.Count == 0)
          {
            m_data_available.Reset();
          }
          else
          {
            m_data_available.Set();
          }

          Monitor.Exit(m_queue);
        }
      }

      return _rc;
    } // DequeueAll

    public Int32 Count
    {
      get
      {
        Queue _q = m_queue;
        Monitor.Enter(_q);
        try
        {
          return m_queue.Count;
        }
        finally
        {
          Monitor.Exit(_q);
        }
      }
    }

    public void Enqueue(Object Item)
    {
      try
      {
        Monitor.Enter(m_queue);

        m_queue.Enqueue(Item);
        m_data_available.Set();
      }
      finally
      {
        Monitor.Exit(m_queue);
      }
    } // Enqueue

    public Boolean Contains(Object ObjectItem)
    {
      Boolean _result_value = false;

      try
      {
        Monitor.Enter(m_queue);

        foreach (Object _obj in m_queue)
        {
          if (_obj.Equals(ObjectItem))
          {
            _result_value = true;
            break;
          }
        }

        m_data_available.Set();

        return _result_value;
      }
      finally
      {
        // Nothing is removed here, but the event is still brought in line with the queue: set if
        // items remain, reset if it is empty.
        if (m_queue.Count == 0)
        {
          m_data_available.Reset();
        }
        else
        {
          m_data_available.Set();
        }

        Monitor.Exit(m_queue);
      }


    } // Contains

    public Boolean Contains(Object ObjectItem, String Property)
    {
      Boolean _result_value = false;

      try
      {
        Monitor.Enter(m_queue);

        foreach (Object _obj in m_queue)
        {
          // Items match when the named property of each, read by reflection on its runtime type,
          // has the same ToString text; a property missing on either object makes GetProperty
          // return null, and the call throws.
          if (_obj.GetType().GetProperty(Property).GetValue(_obj, null).ToString() == ObjectItem.GetType().GetProperty(Property).GetValue(ObjectItem, null).ToString())
          {
            _result_value = true;
            break;
          }
          _result_value = false;
        }

        m_data_available.Set();

        return _result_value;
      }
      finally
      {

        if (m_queue.Count == 0)
        {
          m_data_available.Reset();
        }
        else
        {
          m_data_available.Set();
        }

        Monitor.Exit(m_queue);
      }


    } // Contains
  }
}
