/*
 * Runs cancellable async work on the thread pool and keeps each task and its token source in two
 * parallel lists, so callers can wait for all, cancel all, or count unfinished work. Exceptions
 * thrown by the work are caught inside the wrapper and do not reach WaitAllTasksAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace Core.Classes
{
    public class TaskManager
    {
        private List<Task> _tasks = new List<Task>();
        private List<CancellationTokenSource> _cancellationTokens = new List<CancellationTokenSource>();

        public void AddTask(Func<CancellationToken, Task> taskFunc)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            // Because the token is also passed to Task.Run, cancelling before the delegate starts
            // leaves the task Canceled, and Task.WhenAll would then throw.
            var task = Task.Run(async () =>
            {
                try
                {
                    await taskFunc(cancellationTokenSource.Token);
                }
                catch (OperationCanceledException)
                {
                    // Task was cancelled
                }
                catch (Exception)
                {
                }
            }, cancellationTokenSource.Token);

            _tasks.Add(task);
            _cancellationTokens.Add(cancellationTokenSource);
        }

        public async Task WaitAllTasksAsync()
        {
            await Task.WhenAll(_tasks);
        }

        public void CancelAllTasks()
        {
            foreach (var cancellationTokenSource in _cancellationTokens)
            {
                cancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Finished tasks are never removed, so each call scans every task ever added.
        /// </summary>
        public int RunningTaskCount => _tasks.Count(task => !task.IsCompleted);

        public void RunBackgroundTask(Task task)
        {
            Task.Run(async () =>
            {
                await task;
            });
        }
    }
}
