/*
 * Tests of the Usuals helpers. The first installs a queueing SynchronizationContext on the test
 * thread and raises wrapped handlers from a worker thread. It checks that nothing runs on the
 * worker and that both calls wait in the queue, then run on the test thread. The second attaches a
 * trace listener, logs one message and one exception through Log.LogManager, and checks that both
 * texts reached the listener.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Usuals;
using Xunit;

namespace Core.Tests
{
  /// <summary>
  /// xUnit runs the tests of one named collection one after another, never in parallel.
  /// </summary>
  [Collection("Dispatching")]
  public class UsualsTests
  {
    /// <summary>
    /// A context whose posted callbacks wait until the test runs them on its own thread.
    /// </summary>
    private class QueueContext : SynchronizationContext
    {
      public BlockingCollection<Action> Posted { get; } = new BlockingCollection<Action>();

      public override void Post(SendOrPostCallback _callback, object _state)
      {
        // The callback is stored instead of run, so the test decides when it runs and on which
        // thread.
        Posted.Add(() => _callback(_state));
      }
    }

    [Fact]
    public void DispatchedHandlersRunOnTheUIContextWhereverTheyWereWrapped()
    {
      var context = new QueueContext();
      SynchronizationContext previous = SynchronizationContext.Current;
      // SynchronizationContext.Current belongs to each thread, so only the test thread gets this
      // context; the new worker thread starts with none.
      SynchronizationContext.SetSynchronizationContext(context);
      try
      {
        var handler_threads = new ConcurrentQueue<int>();
        EventHandler<EventArgs> record = (sender, e) => handler_threads.Enqueue(Environment.CurrentManagedThreadId);
        EventHandler<EventArgs> wrapped_here = EventTools.EventHandlerDispatched(record);

        var worker = new Thread(() =>
        {
          // This handler was wrapped on the test thread, and the next one is wrapped on the
          // worker, yet both are expected to post to the same context.
          wrapped_here(this, EventArgs.Empty);
          EventTools.EventHandlerDispatched(record)(this, EventArgs.Empty);
        });
        worker.Start();
        worker.Join();
        // After Join, an empty queue shows that the worker's calls were posted rather than run
        // inline.
        Assert.Empty(handler_threads);

        // Each take waits at most 1000 ms, and one post is expected per call, so two in all.
        Assert.True(context.Posted.TryTake(out Action first, 1000));
        Assert.True(context.Posted.TryTake(out Action second, 1000));
        first();
        second();
        // Both recorded ids equal the test thread's id because the test ran the posted actions
        // itself.
        Assert.Equal(new[] { Environment.CurrentManagedThreadId, Environment.CurrentManagedThreadId }, handler_threads);
      }
      finally
      {
        // The previous context is put back so that later tests on this thread do not post to the
        // queue.
        SynchronizationContext.SetSynchronizationContext(previous);
      }
    }

    private class Recorder : System.Diagnostics.TraceListener
    {
      /// <summary>
      /// Write and WriteLine append to Text, and WriteLine adds "\n".
      /// </summary>
      public string Text = string.Empty;

      public override void Write(string _message) => Text += _message;

      public override void WriteLine(string _message) => Text += _message + "\n";
    }

    [Fact]
    public void TheLoggerWritesToTraceWhereThereIsNoEventLog()
    {
      var recorder = new Recorder();
      // Trace.Listeners is shared by the whole process, so the recorder is removed in finally even
      // if logging throws.
      System.Diagnostics.Trace.Listeners.Add(recorder);
      try
      {
        Log.LogManager.GetLogger().Info("scan started");
        Log.LogManager.GetLogger().Error(new InvalidOperationException("no folder"));
      }
      finally
      {
        System.Diagnostics.Trace.Listeners.Remove(recorder);
      }

      Assert.Contains("scan started", recorder.Text);
      // The exception is logged with its message, so "no folder" must appear in the trace text.
      Assert.Contains("no folder", recorder.Text);
    }
  }
}
