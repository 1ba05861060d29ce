using System.Net;

namespace Blazor.Services.Api.CloudStorage;

/// <summary>
/// Request content that sends a stream in chunks and reports the bytes sent so far after each
/// chunk. The stream is read from its current position and is not disposed here.
/// </summary>
public sealed class ProgressStreamContent : HttpContent
{
    private const int ChunkSize = 81920;

    private readonly Stream _content;
    private readonly long _size;
    private readonly Action<long> _onProgress;

    public ProgressStreamContent(Stream content, long size, Action<long> onProgress)
    {
        _content = content ?? throw new ArgumentNullException(nameof(content));
        _size = size;
        _onProgress = onProgress ?? throw new ArgumentNullException(nameof(onProgress));
    }

    protected override async Task SerializeToStreamAsync(Stream stream, TransportContext? context)
    {
        var buffer = new byte[ChunkSize];
        long sent = 0;
        int read;
        while ((read = await _content.ReadAsync(buffer.AsMemory(0, buffer.Length))) > 0)
        {
            await stream.WriteAsync(buffer.AsMemory(0, read));
            sent += read;
            _onProgress(sent);
        }
    }

    protected override bool TryComputeLength(out long length)
    {
        length = _size;
        return true;
    }
}
