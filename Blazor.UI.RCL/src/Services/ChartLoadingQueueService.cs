/*
 * Lets callers take turns loading charts one at a time through a semaphore with a single permit. A
 * request marks the chart active, queues it and starts a background pass. That pass waits for the
 * permit, dequeues the next chart and completes that chart's task so its caller may load. The
 * permit stays taken until the caller reports back through CompleteChartLoad. Cancelled entries
 * are dropped from the active map and skipped when they are dequeued.
 */
using System.Collections.Concurrent;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Services {

    public class ChartLoadingQueueService : IChartLoadingQueueService {

        private readonly ConcurrentQueue<ChartLoadRequest> _loadQueue = new();
        private readonly ConcurrentDictionary<string, ChartLoadRequest> _activeRequests = new();
        private readonly ConcurrentDictionary<string, TaskCompletionSource<bool>> _completionSources = new();
        /// <summary>
        /// With one permit, at most one signalled chart holds it, from dequeue until
        /// CompleteChartLoad.
        /// </summary>
        private readonly SemaphoreSlim _loadSemaphore = new(1, 1);
        private readonly object _queueLock = new();

        public async Task<bool> RequestChartLoadAsync(string chartId, CancellationToken cancellationToken = default) {
            // Check if this chart is already being processed
            if (_activeRequests.ContainsKey(chartId)) {
                // Chart is already being processed, wait for it to complete
                var existingCompletion = _completionSources.GetOrAdd(chartId, _ => new TaskCompletionSource<bool>());
                return await existingCompletion.Task;
            }

            var request = new ChartLoadRequest(chartId, DateTime.UtcNow);
            var completionSource = new TaskCompletionSource<bool>();
            _completionSources[chartId] = completionSource;
            _activeRequests[chartId] = request;

            lock (_queueLock) {
                _loadQueue.Enqueue(request);
            }

            // Start processing the queue
            _ = Task.Run(() => ProcessQueueAsync(cancellationToken));

            try {
                return await completionSource.Task.WaitAsync(cancellationToken);
            } catch (OperationCanceledException) {
                // Removing the entry makes the queue pass skip it later instead of granting it the
                // permit.
                CancelChartLoad(chartId);
                return false;
            }
        }

        public void CompleteChartLoad(string chartId) {
            bool heldSlot = false;
            if (_completionSources.TryRemove(chartId, out var completionSource)) {
                // A successful result means the queue pass signalled this chart and took the
                // permit for it. A chart completed while still waiting never held it.
                heldSlot = completionSource.Task.IsCompletedSuccessfully;
                completionSource.TrySetResult(true);
            }
            _activeRequests.TryRemove(chartId, out _);
            // Releases the permit only when this chart had been signalled and still held it.
            if (heldSlot) {
                _loadSemaphore.Release();
            }
        }

        public void CancelChartLoad(string chartId) {
            if (_completionSources.TryRemove(chartId, out var completionSource)) {
                completionSource.TrySetCanceled();
            }
            _activeRequests.TryRemove(chartId, out _);
        }

        /// <summary>
        /// Position is 1-based from the queue head and counts cancelled entries not yet dequeued.
        /// The result is -1 once the chart has been dequeued or if it was never queued.
        /// </summary>
        public int GetQueuePosition(string chartId) {
            lock (_queueLock) {
                int position = 0;
                foreach (var request in _loadQueue) {
                    position++;
                    if (request.ChartId == chartId) {
                        return position;
                    }
                }
                return -1;
            }
        }

        public int GetQueueLength() {
            return _loadQueue.Count;
        }

        private async Task ProcessQueueAsync(CancellationToken cancellationToken) {
            while (!cancellationToken.IsCancellationRequested && !_loadQueue.IsEmpty) {
                await _loadSemaphore.WaitAsync(cancellationToken);

                if (_loadQueue.TryDequeue(out var request)) {
                    // Check if the request is still valid (not cancelled)
                    if (_activeRequests.ContainsKey(request.ChartId)) {
                        // Signal that this chart can now load
                        if (_completionSources.TryGetValue(request.ChartId, out var completion)) {
                            // The permit now belongs to this chart and is returned by
                            // CompleteChartLoad.
                            completion.SetResult(true);
                        }
                    } else {
                        // The entry was cancelled, so the permit goes straight back and the next
                        // chart can proceed.
                        _loadSemaphore.Release();
                    }
                } else {
                    // Another pass emptied the queue first, so the unused permit is returned.
                    _loadSemaphore.Release();
                }
            }
        }

        private record ChartLoadRequest(string ChartId, DateTime RequestTime);
    }
}
