using System.Net;
using GalteTix.Models;
using GalteTix.Services;

namespace GalteTix.Tests;

public class GifCacheServiceTests
{
    [Fact]
    public async Task Gif_is_downloaded_once_then_served_and_downloaded_again_over_an_empty_file()
    {
        var handler = new CountingHandler();
        var cache = new GifCacheService(new HttpClient(handler));
        var result = new GifSearchResult { Id = "../x1", FullUrl = "http://localhost/x1.gif", Source = MemeSource.Giphy };

        var path = await cache.GetOrDownloadAsync(result, CancellationToken.None);
        Assert.Equal(path, await cache.GetOrDownloadAsync(result, CancellationToken.None));
        Assert.Equal(1, handler.Requests);
        Assert.Equal("Giphy_x1.gif", Path.GetFileName(path));
        Assert.Equal([7, 8, 9], await File.ReadAllBytesAsync(path));

        await File.WriteAllBytesAsync(path, []);
        await cache.GetOrDownloadAsync(result, CancellationToken.None);
        Assert.Equal(2, handler.Requests);
        Assert.Equal([7, 8, 9], await File.ReadAllBytesAsync(path));
    }

    private sealed class CountingHandler : HttpMessageHandler
    {
        public int Requests { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            Requests++;
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent([7, 8, 9]) });
        }
    }
}
