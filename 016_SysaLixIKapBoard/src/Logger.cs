/*
 * Logs to a file without blocking the caller: WriteLine only queues a timestamped line. A
 * long-running task, started by StartNew, drains the queue into the file in append mode. Before
 * opening the file, the writer polls every 500 ms until the first message arrives. After that it
 * writes and flushes one message at a time, sleeping 500 ms whenever the queue is empty. Dispose
 * cancels the task and waits for it to finish.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SysaLix.IKapBoard
{
    internal sealed class Logger:IDisposable, ILogger
    {
        private readonly string _filePath;
        private readonly ConcurrentQueue<string> _buffer = new();
        private Task? _task;
        private CancellationTokenSource? _cts;

        private Logger(string filePath)
        {
            _filePath = filePath;
        }

        public static Logger StartNew(string filePath)
        {
            var log = new Logger(filePath);
            log.Start();
            return log;
        }

        private void Start()
        {
            if (_task != null)
            { 
                return; 
            }
            _cts= new();
            _task = Task.Factory.StartNew(WriteThread, TaskCreationOptions.LongRunning);
        }

        private void WriteThread()
        {
            var token = _cts!.Token;
            while (!token.IsCancellationRequested)
            {
                if (!_buffer.IsEmpty)
                { 
                    break;
                }
                Thread.Sleep(500);
            }

            // Cancelled before any message arrived: return without creating or opening the file.
            if (token.IsCancellationRequested)
            { 
                return;
            }
            using var file = new FileStream(_filePath, FileMode.Append, FileAccess.Write, FileShare.Read);
            using StreamWriter sw = new StreamWriter(file);
            // The loop exits as soon as cancellation is seen, so lines still queued at Dispose are
            // left unwritten.
            while (!token.IsCancellationRequested)
            {
                if (_buffer.TryDequeue(out string msg))
                {
                    sw.Write(msg);
                    sw.Flush();
                }
                else
                {
                    Thread.Sleep(500);
                }
            }
        }

        public void Dispose()
        {
            _cts?.Cancel();
            _task?.Wait();
            _cts?.Dispose();
        }

        public void WriteLine(string msg)
        {
            // The timestamp is taken when the line is queued, not when it is written. Each entry
            // carries its own CRLF because the writer uses Write.
            _buffer.Enqueue($"{DateTime.Now:yyyyMMdd HH:mm:ss.fff} {msg}\r\n");
        }
    }
}
