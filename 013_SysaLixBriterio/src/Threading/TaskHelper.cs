/*
 * Starts groups of tasks and waits on them. The RunTasks overloads start one task per count or
 * array element and return the tasks without waiting, for the wait helpers here to consume.
 * ParallelForeach instead shares a bag of items among a fixed number of workers and returns one
 * task that finishes when all of them are done. SafeWaitAll turns a failure of any task into a
 * fault result with code -1.
 */
using SysaLix.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SysaLix.Briterio.Threading
{
    public static class TaskHelper
    {
        /// <summary>
        /// True hints the scheduler to give the task a dedicated thread; false uses normal
        /// thread-pool scheduling.
        /// </summary>
        public static Task Run(Action action, bool longRunning = true)
            => longRunning ?
                Task.Factory.StartNew(action, TaskCreationOptions.LongRunning) :
                Task.Run(action);

        public static Task ParallelForeach<T>(this ICollection<T> items, Action<T> action, int threadCount, bool longRunning = false)
        {
            // A bag lets workers take items concurrently, but the take order is unspecified, so
            // items are not processed in collection order. An empty collection makes each worker
            // exit at once.
            ConcurrentBag<T> items2Consume = new ConcurrentBag<T>(items);

            Task[] tasks = new Task[threadCount];

            // With 10 items and 3 workers, each worker keeps taking until the bag is empty, so the
            // share per worker varies. A threadCount of 0 gives an empty array, and WhenAll then
            // completes at once without processing anything.
            for (int threadIndex = 0; threadIndex < threadCount; threadIndex++)
            {
                tasks[threadIndex] = Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        if (items2Consume.TryTake(out T item))
                        {
                            // An exception here ends only this worker's loop and faults its task.
                            // The others keep draining the bag, and the combined task faults once
                            // all have finished.
                            action.Invoke(item);
                        }
                        else
                        {
                            break;
                        }
                    }
                }, longRunning ? TaskCreationOptions.LongRunning : TaskCreationOptions.None);
            }

            return Task.WhenAll(tasks);
        }

        public static Task[] RunTasks(int count, Action action, bool longRunning)
        {
            var tasks = new Task[count];

            for (int taskIndex = 0; taskIndex < count; taskIndex++)
                tasks[taskIndex] = Task.Factory.StartNew(action, longRunning ? TaskCreationOptions.LongRunning : TaskCreationOptions.None);

            return tasks;
        }

        public static Task[] RunTasks(int count, Action<int> action)
        {
            var tasks = new Task[count];

            for (int taskIndex = 0; taskIndex < count; taskIndex++)
            {
                // A for loop has one shared variable, so without this copy the lambdas could all
                // see its final value.
                var index_this = taskIndex;
                tasks[taskIndex] = Task.Run(() => action.Invoke(index_this));
            }

            return tasks;
        }

        public static Task[] RunTasks<T>(T[] items, Action<T, int> action, bool longRunning = false)
        {
            var tasks = new Task[items.Length];

            for (int taskIndex = 0; taskIndex < items.Length; taskIndex++)
            {
                var index_this = taskIndex;
                tasks[taskIndex] = Task.Factory.StartNew(() => action.Invoke(items[index_this], index_this), longRunning ? TaskCreationOptions.LongRunning : TaskCreationOptions.None);
            }

            return tasks;
        }
        /// <summary>
        /// Returns typed tasks, so callers can read each Result after waiting.
        /// </summary>
        public static Task<TReturn>[] RunTasks<T, TReturn>(T[] items, Func<T, int, TReturn> action, bool longRunning = false)
        {
            var tasks = new Task<TReturn>[items.Length];

            for (int taskIndex = 0; taskIndex < items.Length; taskIndex++)
            {
                var index_this = taskIndex;
                tasks[taskIndex] = Task.Factory.StartNew(() => action.Invoke(items[index_this], index_this), longRunning ? TaskCreationOptions.LongRunning : TaskCreationOptions.None);
            }

            return tasks;
        }

        public static void WaitAll(this Task[] tasks) => Task.WaitAll(tasks);

        public static ActionResultValue SafeWaitAll(this Task[] tasks)
        {
            try
            {
                // Waits for all tasks, then throws an AggregateException if any task faulted or
                // was canceled.
                Task.WaitAll(tasks);
                return ActionResultValue.OK;
            }
            catch (Exception ex)
            {
                return ActionResultValue.CreateFault(-1, ex.Message, ex);
            }
        }

        public static ActionResultValue SafeWaitAll<T>(this Task<T>[] tasks)
        {
            try
            {
                // Array covariance lets the Task<T>[] be passed as a Task[].
                Task[] taskObjects = tasks;
                Task.WaitAll(taskObjects);
                return ActionResultValue.OK;
            }
            catch (Exception ex)
            {
                return ActionResultValue.CreateFault(-1, ex.Message, ex);
            }
        }

        /// <summary>
        /// Each poll blocks on the task for up to iterationTimeout ms, and the outer loop adds no
        /// sleep. Returns false once the token is canceled. A faulted task makes task.Wait throw,
        /// and that exception propagates.
        /// </summary>
        public static bool TryWait(this Task task, CancellationToken token, int iterationTimeout = 50) => WaitHelper.Wait(() => task.Wait(iterationTimeout), token, iterationTimeout: 0);
    }
}
