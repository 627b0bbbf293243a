/*
 * Tests of the Bralavia utilities: worker pools that run queued tasks singly or in batches and
 * keep going after a task throws, a waitable queue passed between threads, elapsed-time
 * measurement, UTF-8 XML round trips, deflated base64 text, and deletion of old log files by mask.
 * The worker-pool tests share Counted's static Done and Batches fields. Each test sets them before
 * it enqueues anything, because the pool's threads signal whatever event is current when a task
 * runs.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using Bralavia.Utilities;
using Xunit;

namespace WELVOLIA.Tests
{
  public class UtilitiesTests
  {
    /// <summary>
    /// Each run signals Done once for each task it covers: once from Execute, and by the batch
    /// length from Execute(Tasks). A CountdownEvent of N therefore reaches zero after N tasks
    /// however they are grouped, and Batches counts the batch calls.
    /// </summary>
    public class Counted : Bralavia.Utilities.Task
    {
      public static CountdownEvent Done;
      public static Int32 Batches;

      public override void Execute()
      {
        Done.Signal();
      }

      public override void Execute(Bralavia.Utilities.Task[] Tasks)
      {
        Interlocked.Increment(ref Batches);
        Done.Signal(Tasks.Length);
      }
    }

    [Fact]
    public void WorkerPoolsRunQueuedTasksOneByOneOrInBatches()
    {
      Counted.Done = new CountdownEvent(5);
      WorkerPool _pool = new WorkerPool("UnitPool", 2);
      for (Int32 _i = 0; _i < 5; _i++)
      {
        _pool.EnqueueTask(new Counted());
      }
      Assert.True(Counted.Done.Wait(15000));

      Counted.Done = new CountdownEvent(4);
      Counted.Batches = 0;
      WorkerPool _batch = new WorkerPool("UnitBatch", 1, true);
      for (Int32 _i = 0; _i < 4; _i++)
      {
        _batch.EnqueueTask(new Counted());
      }
      Assert.True(Counted.Done.Wait(15000));
      // Four tasks on one batching worker may arrive in one batch or in up to four, depending on
      // when the worker dequeues, so only the range is checked.
      Assert.InRange(Counted.Batches, 1, 4);
    }

    [Fact]
    public void WaitableQueueHandsItemsBetweenThreadsAndTimesOut()
    {
      WaitableQueue _queue = new WaitableQueue();
      Object _item;

      // On an empty queue, Dequeue returns false after the 100 ms timeout and leaves the item
      // null.
      Assert.False(_queue.Dequeue(out _item, 100));
      Assert.Null(_item);

      // The item is enqueued 100 ms later on another thread, so Dequeue has to wait for it rather
      // than find it already queued.
      new Thread(() => { Thread.Sleep(100); _queue.Enqueue("sent"); }).Start();
      Assert.True(_queue.Dequeue(out _item, 10000));
      Assert.Equal("sent", _item);
      Assert.Equal(0, _queue.Count);
    }

    [Fact]
    public void PerformanceAndProfilerMeasureElapsedTime()
    {
      TimeSpan _measured = TimeSpan.Zero;
      TimeSpan _start = Performance.GetTickCount();
      using (Profiler.Start(_elapsed => _measured = _elapsed))
      {
        Thread.Sleep(60);
      }
      // The bound is 50 ms, below the 60 ms slept, so coarse timer ticks don't fail the test.
      Assert.True(_measured.TotalMilliseconds >= 50);
      // The start sample was taken before the profiler began, so the time elapsed since it covers
      // at least the profiled span.
      Assert.True(Performance.GetElapsedTicks(_start) >= _measured);
      // A last sample earlier than the first wraps around instead of going negative.
      Assert.True(Performance.GetElapsedTicks(TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(1)) > TimeSpan.Zero);
    }

    public class Sample
    {
      public String Name;
      public Int32 Value;
    }

    [Fact]
    public void XmlSerializationRoundTripsInUtf8()
    {
      String _xml = XmlSerializationHelper.Serialize(new Sample { Name = "Ñandú", Value = 42 });
      Assert.Contains("utf-8", _xml);
      Assert.DoesNotContain("xmlns:xsi", _xml);
      Sample _back = XmlSerializationHelper.Deserialize<Sample>(_xml);
      Assert.Equal("Ñandú", _back.Name);
      Assert.Equal(42, _back.Value);
    }

    [Fact]
    public void DeflateStringGivesBase64OfTheDeflatedText()
    {
      String _text = new String('x', 500) + "end";
      String _deflated;
      Tools.DeflateString(_text, out _deflated);

      // Inflating with a bare DeflateStream and UTF-8 checks that the base64 holds raw deflate
      // data of the UTF-8 bytes.
      using (DeflateStream _inflate = new DeflateStream(new MemoryStream(Convert.FromBase64String(_deflated)), CompressionMode.Decompress))
      using (StreamReader _reader = new StreamReader(_inflate, Encoding.UTF8))
      {
        Assert.Equal(_text, _reader.ReadToEnd());
      }
    }

    [Fact]
    public void ClearHistoryLogFilesDeletesOnlyOldFilesOfTheMask()
    {
      String _dir = Path.Combine(Path.GetTempPath(), "welvolia-clear-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(_dir);
      String _old = Path.Combine(_dir, "old.txt");
      String _new = Path.Combine(_dir, "new.txt");
      String _other = Path.Combine(_dir, "old.log");
      foreach (String _f in new[] { _old, _new, _other }) File.WriteAllText(_f, "x");
      // Both old files are 8 days old, past the 7-day limit, but only old.txt matches "*.txt";
      // new.txt is too recent and old.log is outside the mask, so both must remain.
      File.SetLastWriteTime(_old, DateTime.Now.AddDays(-8));
      File.SetLastWriteTime(_other, DateTime.Now.AddDays(-8));

      Tools.ClearHistoryLogFiles(_dir, "*.txt", 7);
      // A folder that doesn't exist must not throw.
      Tools.ClearHistoryLogFiles(Path.Combine(_dir, "missing"), "*.txt", 7);

      Assert.False(File.Exists(_old));
      Assert.True(File.Exists(_new));
      Assert.True(File.Exists(_other));
    }

    public class Throwing : Bralavia.Utilities.Task
    {
      public override void Execute()
      {
        throw new InvalidOperationException("task failed");
      }

      public override void Execute(Bralavia.Utilities.Task[] Tasks)
      {
        throw new InvalidOperationException("batch failed");
      }
    }

    // A task that throws neither ends its worker nor leaves it counted as busy.
    [Fact]
    public void WorkerPoolsGoOnAfterATaskThrows()
    {
      Counted.Done = new CountdownEvent(1);
      WorkerPool _pool = new WorkerPool("UnitThrowPool", 1);
      _pool.EnqueueTask(new Throwing());
      _pool.EnqueueTask(new Counted());
      Assert.True(Counted.Done.Wait(15000));
      // Counted signals from inside Execute, which can be before its worker is counted as free
      // again, so the count is polled for up to 5 s.
      for (Int32 _i = 0; _i < 50 && _pool.AvailableWorkers < 1; _i++)
      {
        Thread.Sleep(100);
      }
      Assert.Equal(1, _pool.AvailableWorkers);

      Counted.Done = new CountdownEvent(1);
      WorkerPool _batch = new WorkerPool("UnitThrowBatch", 1, true);
      _batch.EnqueueTask(new Throwing());
      // The pause lets the throwing task run as a batch of its own before Counted is queued.
      Thread.Sleep(3000);
      _batch.EnqueueTask(new Counted());
      Assert.True(Counted.Done.Wait(15000));
    }
  }
}
