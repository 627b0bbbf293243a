/*
 * Thread-safe FIFO that lets consumers block until items arrive. A lock on the inner Queue guards
 * every access, and an AutoResetEvent stays signaled whenever items remain, so each waiting
 * consumer wakes, takes an item and passes the signal on to the next. Dequeue takes one item, with
 * or without a timeout; DequeueAll takes a batch sized to a WorkerPool's free workers. Producers
 * call Enqueue, which always signals.
 */
using System;
using System.Collections;
using System.Threading;

namespace WELVOLIA.Common
{
  public class WaitableQueue
  {
    Queue m_queue;
    /// <summary>
    /// An AutoResetEvent releases one waiter per Set; the finally blocks Set it again whenever
    /// items remain after a take.
    /// </summary>
    AutoResetEvent m_data_available;

    public WaitableQueue()
    {
      m_queue = new Queue();
      m_data_available = new AutoResetEvent(false);
    }

    public object Dequeue()
    {
      object _item;

      // A Timeout of -1 waits without limit, so this method returns only with an item.
      while (!this.Dequeue(out _item, -1))
      {
        Thread.Sleep(10);
      }

      return _item;
    } // Dequeue

    public bool Dequeue(out object Item, int Timeout)
    {
      int _t0;
      int _t1;
      bool _ret_val;


      Item = null;
      _t0 = Misc.GetTickCount();
      _ret_val = false;

      while (true)
      {
        if (Timeout == -1)
        {
          _t1 = -1;
        }
        else
        {
          // The remaining wait is recomputed on each pass from the start tick. With Timeout 1000
          // and 400 elapsed after a wake that found the queue empty, the next wait is 600; once
          // the time is used up it is 0.
          _t1 = Timeout - (int)Misc.GetElapsedTicks(_t0);
          _t1 = Math.Max(0, _t1);
        }

        // WaitOne(0) still returns true when the event is already signaled, so a zero timeout
        // takes an available item without blocking.
        if (!m_data_available.WaitOne(_t1))
        {
          return false;
        }

        lock (m_queue)
        {
          try
          {
            if (m_queue.Count == 0)
            {
              // continue leaves the lock through the finally and waits again; this happens when
              // another consumer took the item first.
              continue;
            }

            Item = m_queue.Dequeue();
            _ret_val = true;
            break;
          }
          finally
          {
            // Resetting on an empty queue and setting otherwise keeps the event matching "items
            // remain" after every take.
            if (m_queue.Count == 0)
              m_data_available.Reset();
            else
              m_data_available.Set();
          }
        }
      }



      return _ret_val;
    } // Dequeue

    public object[] DequeueAll(WorkerPool Pool)
    {
      object[] _items;
      int _num_workers;
      int _num_per_worker;
      int _num_items;

      while (true)
      {
        if (!m_data_available.WaitOne())
        {
          System.Threading.Thread.Sleep(100);
          continue;
        }

        lock (m_queue)
        {
          try
          {
            if (m_queue.Count == 0)
              continue;

            // AvailableWorkers is total workers minus busy ones; zero or a negative value counts
            // as one and logs a warning.
            _num_workers = Pool.AvailableWorkers;

            if (_num_workers <= 0)
            {
              _num_workers = 1;
              Log.Warning("No workers available");
            }

            // The batch is the queue split evenly over free workers, rounded up, but at least ten
            // items, or the whole queue if it is shorter. With 25 items and 3 free workers, 9 is
            // raised to 10, so 10 are taken; with 5 items and 2 free workers, 3 is raised to 5,
            // the whole queue.
            _num_per_worker = (m_queue.Count + _num_workers - 1) / _num_workers;
            _num_per_worker = Math.Max(Math.Min(10, m_queue.Count), _num_per_worker);
            if (m_queue.Count > _num_per_worker)
            {
              _items = new object[_num_per_worker];
              for (_num_items = 0; _num_items < _num_per_worker; _num_items++)
              {
                _items[_num_items] = m_queue.Dequeue();
              }
            }
            else
            {
              // When the batch covers the whole queue, every item is copied out in order and the
              // queue is emptied.
              _items = m_queue.ToArray();
              m_queue.Clear();
            }


            return _items;
          }
          finally
          {
            if (m_queue.Count == 0)
              m_data_available.Reset();
            else
              m_data_available.Set();
          }
        }
      }
    } // DequeueAll

    public int Count
    {
      get
      {
        lock (m_queue)
        {
          return m_queue.Count;
        }
      }
    } // Count

    public void Enqueue(object Item)
    {

      lock (m_queue)
      {
        m_queue.Enqueue(Item);
        m_data_available.Set();
      }

    } // Enqueue

    public bool Contains(Object ObjectItem)
    {
      Boolean _ret = false;
      lock (m_queue)
      {
        try
        {
          foreach (Object _object in m_queue)
          {
            // Equals is called on each queued item, so the queue must hold no null items.
            if (_object.Equals(ObjectItem))
            {
              _ret = true;
              break;
            }
          }
          m_data_available.Set();
          return _ret;
        }
        finally
        {
          if (m_queue.Count == 0)
            m_data_available.Reset();
          else
            m_data_available.Set();
        }
      }
    } //Contains

    public bool Contains(Object ObjectItem, String Property)
    {
      Boolean _ret = false;
      lock (m_queue)
      {
        try
        {
          foreach (Object _object in m_queue)
          {
            // Compares the ToString of the named property, read by reflection, on both objects;
            // the property must exist and be non-null on the argument and on every item visited,
            // or a NullReferenceException is thrown.
            if (_object.GetType().GetProperty(Property).GetValue(_object, null).ToString() == ObjectItem.GetType().GetProperty(Property).GetValue(ObjectItem, null).ToString())
            {
              _ret = true;
              break;
            }
            else
            {
              _ret = false;
            }
          }
          m_data_available.Set();
          return _ret;
        }
        finally
        {
          if (m_queue.Count == 0)
            m_data_available.Reset();
          else
            m_data_available.Set();
        }
      }
    } //Contains
  } //WaitableQueue
}
