namespace Rendanix.Caching;

/// <summary>
/// 缓存服务接口
/// </summary>
public interface ICacheService
{
    /// <summary>
    /// 设置缓存（永不过期）
    /// </summary>
    /// <param name="key">键</param>
    /// <param name="value">值</param>
    /// <typeparam name="T">值类型</typeparam>
    void Set<T>(string key, T value);

    /// <summary>
    /// 设置缓存并指定过期时间
    /// </summary>
    /// <param name="key">键</param>
    /// <param name="value">值</param>
    /// <param name="expire">相对过期时间</param>
    /// <typeparam name="T">值类型</typeparam>
    void Set<T>(string key, T value, TimeSpan expire);

    /// <summary>
    /// 判断键是否存在
    /// </summary>
    /// <param name="key">键</param>
    /// <returns></returns>
    bool ExistKey(string key);

    /// <summary>
    /// 获取缓存，不存在时返回默认值
    /// </summary>
    /// <param name="key">键</param>
    /// <typeparam name="T">值类型</typeparam>
    /// <returns></returns>
    T Get<T>(string key);

    /// <summary>
    /// 获取以指定前缀开头的所有键（完整键名）
    /// </summary>
    /// <param name="prefix">键前缀</param>
    /// <returns></returns>
    List<string> GetKeysByPrefixKey(string prefix);

    /// <summary>
    /// 获取缓存，不存在时调用工厂创建并添加
    /// </summary>
    /// <param name="key">键</param>
    /// <param name="factory">创建值的工厂，参数为键</param>
    /// <param name="seconds">过期时间（秒）。0 表示永不过期，小于0 使用缓存默认过期时间</param>
    /// <typeparam name="T">值类型</typeparam>
    /// <returns></returns>
    T GetOrAdd<T>(string key, Func<string, T> factory, int seconds);

    /// <summary>
    /// 移除缓存
    /// </summary>
    /// <param name="key">键</param>
    void Remove(string key);
}
