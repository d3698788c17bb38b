/*
 * Removes one user's cached organization and data-scope entries from the app cache service, and
 * that user's org list for one database from a shared default cache, which it also exposes.
 */
using Rendanix.Caching;
using Chinese;
using Furion;
using Mapster;
using NewLife.Caching;

namespace Rendanix.DataAccess.SqlSugar;

public static class CacheUtil
{
    private static readonly ICache _cache = NewLife.Caching.Cache.Default;

    public static void DeleteUserOrgCache(long userId, string dbConfigId)
    {
        var cacheService = App.GetService<ICacheService>();
        // 删除缓存用户拥有的机构、角色、职位组织缓存
        cacheService.Remove($"sys_user_org:{userId}");

        // 删除缓存用户最大范围内的数据权限
        cacheService.Remove($"sys_role_maxDataScope:{userId}");

        _cache.Remove($"db:{dbConfigId}:orgList:{userId}");
    }

    public static ICache Cache => _cache;
}
