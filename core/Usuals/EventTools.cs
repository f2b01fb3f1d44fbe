using System;
using System.ComponentModel;
using System.Threading;

namespace Usuals
{
  /// <summary>
  /// Helpers for events raised on worker threads and consumed on the UI thread.
  /// </summary>
  public static class EventTools
  {
    #region Nested types

    /// <summary>
    /// Event arguments carrying an object that was added.
    /// </summary>
    public class AddedEventArgs<T> : EventArgs
    {
      public AddedEventArgs(T _object_added)
      {
        ObjectAdded = _object_added;
      }

      public T ObjectAdded { get; }
    }

    /// <summary>
    /// Event arguments carrying a single value.
    /// </summary>
    public class ValueEventArgs<T> : EventArgs
    {
      public ValueEventArgs(T _value)
      {
        Value = _value;
      }

      public T Value { get; }
    }

    #endregion

    #region Members

    /// <summary>
    /// The UI thread's context: the last one a handler was wrapped on (worker threads have none).
    /// </summary>
    private static SynchronizationContext mUIContext;

    #endregion

    #region Public methods

    /// <summary>
    /// Wraps the handler so that it runs on the synchronization context current at wrapping time,
    /// or, wrapped where there was none, on the UI thread's context once one is known. Raised on
    /// that context, or while none is known, the handler is called directly.
    /// </summary>
    public static EventHandler<T> EventHandlerDispatched<T>(EventHandler<T> _handler)
    {
      SynchronizationContext captured = SynchronizationContext.Current;
      mUIContext = captured ?? mUIContext;

      return (sender, e) =>
      {
        SynchronizationContext context = captured ?? mUIContext;
        if (context == null || context == SynchronizationContext.Current)
        {
          _handler(sender, e);
        }
        else
        {
          context.Post(state => _handler(sender, e), null);
        }
      };
    }

    /// <summary>
    /// The same as <see cref="EventHandlerDispatched{T}"/>, shaped for PropertyChanged events.
    /// </summary>
    public static PropertyChangedEventHandler PropertyChangedEventHandlerDispatched(EventHandler<PropertyChangedEventArgs> _handler)
    {
      EventHandler<PropertyChangedEventArgs> dispatched = EventHandlerDispatched(_handler);

      return (sender, e) => dispatched(sender, e);
    }

    /// <summary>
    /// The sender as a T, or null when it is not one.
    /// </summary>
    public static T SenderEvaluate<T>(this object _sender) where T : class
    {
      return _sender as T;
    }

    #endregion
  }
}
