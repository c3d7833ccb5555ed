using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;

namespace Zaltavan.EC.Storage;

/// <summary>
/// Keeps file bytes for a minute in the application's one memory cache, so every instance sees
/// what another has set.
/// </summary>
public class TempFileCacheManager : ITempFileCacheManager
{
    private static readonly TimeSpan Expiration = TimeSpan.FromMinutes(1);

    private readonly IMemoryCache _cache;

    public TempFileCacheManager(IMemoryCache cache)
    {
        _cache = cache;
    }

    public Task SetFileAsync(string token, byte[] content)
    {
        _cache.Set(GetCacheKey(token), content, Expiration);
        return Task.CompletedTask;
    }

    public Task<byte[]> GetFileAsync(string token)
    {
        return Task.FromResult(_cache.Get<byte[]>(GetCacheKey(token)));
    }

    private static string GetCacheKey(string token) => "TempFile:" + token;
}
