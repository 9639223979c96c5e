/*
 * Pairs sent requests with their replies by session id. A sender registers a WaitReplyHandle
 * before sending, and the receive path pushes each reply here. The matching handle then stores the
 * message and releases its waiter through a manual-reset event. Each id maps to at most one
 * pending handle, and its entry leaves the map on delivery or cancellation.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace SysaLix.Briterio.Network;

public class MessagePipe : IDisposable
{
    private readonly ConcurrentDictionary<long, WaitReplyHandle> _waitHandles =
        new ConcurrentDictionary<long, WaitReplyHandle>();

    /// <summary>
    /// Returns true only when a waiter existed and took the reply. The entry is removed either way,
    /// so each session id receives at most one reply. The handle is left to its waiter, who
    /// disposes it: a reply may arrive before the waiter has started to Wait.
    /// </summary>
    public bool Push(IReplyMessage message)
    {
        var find = false;
        if (_waitHandles.TryGetValue(message.SessionId, out var handle))
        {
            try
            {
                handle.Arrived(message);
                find = true;
            }
            catch (ObjectDisposedException)
            {
                // Set can throw when the handle is disposed between the disposed check in Arrived
                // and the signal; the reply is then reported as not taken.
                find = false;
            }
            _waitHandles.TryRemove(message.SessionId, out _);
        }

        return find;
    }

    public WaitReplyHandle WaitMessage(long transId)
    {
        var handle = new WaitReplyHandle(transId);
        // Returns null when the id already has a pending waiter; the earlier handle keeps the
        // slot.
        return _waitHandles.TryAdd(transId, handle) ? handle : null;
    }

    public void CancelWait(long transId)
    {
        if (!_waitHandles.TryGetValue(transId, out var sessionHandle))
        {
            return;
        }
        // Canceled is set before disposal so the holder can tell a cancelled wait from a timeout.
        sessionHandle.Canceled = true;
        if (_waitHandles.TryRemove(transId, out var handle))
            handle.Dispose();
    }

    public void Dispose()
    {
        // A snapshot of the values is disposed, while the entries themselves stay in the map.
        var len = _waitHandles.Values.ToArray();
        foreach (var h in len)
        {
            if (h == null)
            {
                continue;
            }
            h.Dispose();
        }
    }
}

public sealed class WaitReplyHandle : IDisposable
{
    public long SessionId { get; }

    private bool _isDisposed = false;

    private readonly ManualResetEventSlim _eventHandle = new ManualResetEventSlim(false);

    public WaitReplyHandle(long sessionId)
    {
        SessionId = sessionId;
    }

    public IReplyMessage Message { get; private set; }

    public void Arrived(IReplyMessage message)
    {
        if (_isDisposed)
            return;
        // Message is stored before Set, so a woken waiter reads the reply rather than null.
        Message = message;
        _eventHandle.Set();
    }

    public bool Wait<T>(out T message, int timeout = -1) where T : IReplyMessage
    {
        if (_isDisposed)
        {
            message = default(T);
            return false;
        }
        var signal = _eventHandle.Wait(timeout);
        // The cast throws InvalidCastException when the reply is not a T.
        message = signal ? (T)Message : default(T);
        Timeout = !signal;
        return signal;
    }

    public bool Wait(out IReplyMessage message, int timeout = -1)
    {
        if (_isDisposed)
        {
            message = null;
            return false;
        }
        var signal = _eventHandle.Wait(timeout);
        message = signal ? Message : null;              
        Timeout = !signal;
        return signal;
    }

    public bool Wait(int timeout = -1)
    {
        // Timeout keeps its previous value when the handle is already disposed.
        if (_isDisposed)
        {
            return false;
        }
        var signal = _eventHandle.Wait(timeout);
        Timeout = !signal;
        return signal;
    }

    public bool Timeout { get; private set; }

    public bool Canceled { get; internal set; }

    public void Dispose()
    {
        _eventHandle.Dispose();
        _isDisposed = true;
    }
}
