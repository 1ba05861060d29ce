namespace Blazor.UI.RCL.Services;

/// <summary>
/// Queue service to manage sequential chart loading to prevent overwhelming GPU
/// Only one chart loads at a time to prevent "Device Lost" errors from CanvasKit/WebGL
/// </summary>
public interface IChartLoadingQueueService
{
    /// <summary>
    /// Request permission to load a chart. Will wait in queue if another chart is loading.
    /// </summary>
    /// <param name="chartId">Unique identifier for the chart</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>True when permission granted, false if cancelled</returns>
    Task<bool> RequestChartLoadAsync(string chartId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Mark a chart as loaded, releasing the queue for next chart
    /// </summary>
    void CompleteChartLoad(string chartId);

    /// <summary>
    /// Cancel a chart load request and remove from queue
    /// </summary>
    void CancelChartLoad(string chartId);

    /// <summary>
    /// Get the current queue position for a chart (0 if loading, >0 if waiting)
    /// </summary>
    int GetQueuePosition(string chartId);

    /// <summary>
    /// Get count of charts currently in queue
    /// </summary>
    int GetQueueLength();
}
