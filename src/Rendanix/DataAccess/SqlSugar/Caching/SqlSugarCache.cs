using Rendanix.Caching;

namespace Rendanix.DataAccess.SqlSugar.Caching;

/// <summary>
/// SqlSugar缓存实现类
/// </summary>
public class SqlSugarCache : global::SqlSugar.ICacheService
{
	/// <summary>
	/// 缓存服务
	/// </summary>
	private static readonly Rendanix.Caching.ICacheService _cache = App.GetService<Rendanix.Caching.ICacheService>();

	/// <summary>
	/// 添加缓存
	/// </summary>
	/// <param name="key"></param>
	/// <param name="value"></param>
	/// <typeparam name="V"></typeparam>
	public void Add<V>(string key, V value)
	{
		// Every key gets the sys_sqlSugar: prefix, so ORM entries share one namespace in the
		// application cache and can be listed by prefix.
		_cache.Set($"sys_sqlSugar:{key}", value);
	}

	/// <summary>
	/// 添加缓存并设置过期时间
	/// </summary>
	/// <param name="key"></param>
	/// <param name="value"></param>
	/// <param name="cacheDurationInSeconds"></param>
	/// <typeparam name="V"></typeparam>
	public void Add<V>(string key, V value, int cacheDurationInSeconds)
	{
		// The duration is in seconds, so 60 gives one minute.
		_cache.Set($"sys_sqlSugar:{key}", value, TimeSpan.FromSeconds(cacheDurationInSeconds));
	}

	/// <summary>
	/// 判断键是否存在
	/// </summary>
	/// <param name="key"></param>
	/// <typeparam name="V"></typeparam>
	/// <returns></returns>
	public bool ContainsKey<V>(string key)
	{
		// V is unused. Only the presence of the prefixed key is checked.
		return _cache.ExistKey($"sys_sqlSugar:{key}");
	}

	/// <summary>
	/// 获取缓存
	/// </summary>
	/// <param name="key"></param>
	/// <typeparam name="V"></typeparam>
	/// <returns></returns>
	public V Get<V>(string key)
	{
		return _cache.Get<V>($"sys_sqlSugar:{key}");
	}

	/// <summary>
	/// 获取所有缓存
	/// </summary>
	/// <typeparam name="V"></typeparam>
	/// <returns></returns>
	public IEnumerable<string> GetAllKey<V>()
	{
		// Returns every key under the prefix, whatever V is.
		return _cache.GetKeysByPrefixKey("sys_sqlSugar:");
	}

	/// <summary>
	/// 获取缓存没有则添加
	/// </summary>
	/// <param name="key"></param>
	/// <param name="create"></param>
	/// <param name="cacheDurationInSeconds"></param>
	/// <typeparam name="V"></typeparam>
	/// <returns></returns>
	public V GetOrCreate<V>(string key, Func<V> create, int cacheDurationInSeconds = int.MaxValue)
	{
		// The factory ignores the cache key it receives. The default duration of int.MaxValue
		// seconds is passed on unchanged.
		return _cache.GetOrAdd($"sys_sqlSugar:{key}", cacheKey => create(), cacheDurationInSeconds);
	}

	/// <summary>
	/// 移除缓存
	/// </summary>
	/// <param name="key"></param>
	/// <typeparam name="V"></typeparam>
	/// <returns></returns>
	public void Remove<V>(string key)
	{
		_cache.Remove(key);
	}
}
