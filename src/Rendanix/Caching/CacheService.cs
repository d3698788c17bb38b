using NewLife.Caching;

namespace Rendanix.Caching;

/// <summary>
/// 基于 NewLife 默认缓存的缓存服务
/// </summary>
public class CacheService : ICacheService, ISingleton
{
    /// <summary>
    /// NewLife 默认缓存
    /// </summary>
    private readonly ICache _cache = Cache.Default;

    /// <inheritdoc />
    public void Set<T>(string key, T value)
    {
        // NewLife treats an expire of 0 seconds as "never expires" (a negative value would
        // fall back to the cache's default expiry instead).
        _cache.Set(key, value, 0);
    }

    /// <inheritdoc />
    public void Set<T>(string key, T value, TimeSpan expire)
    {
        _cache.Set(key, value, expire);
    }

    /// <inheritdoc />
    public bool ExistKey(string key)
    {
        return _cache.ContainsKey(key);
    }

    /// <inheritdoc />
    public T Get<T>(string key)
    {
        return _cache.Get<T>(key);
    }

    /// <inheritdoc />
    public List<string> GetKeysByPrefixKey(string prefix)
    {
        prefix ??= string.Empty;
        // Keys is a live view of the store, so it is copied; keys that have expired but are not
        // yet purged are left out.
        return _cache.Keys
            .Where(key => key != null && key.StartsWith(prefix, StringComparison.Ordinal) && _cache.ContainsKey(key))
            .ToList();
    }

    /// <inheritdoc />
    public T GetOrAdd<T>(string key, Func<string, T> factory, int seconds)
    {
        return _cache.GetOrAdd(key, factory, seconds);
    }

    /// <inheritdoc />
    public void Remove(string key)
    {
        _cache.Remove(key);
    }
}
