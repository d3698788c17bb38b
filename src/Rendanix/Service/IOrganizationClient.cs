namespace Rendanix.Service;

/// <summary>
/// 机构服务客户端
/// </summary>
public interface IOrganizationClient
{
    /// <summary>
    /// 获取当前用户的机构Id集合
    /// </summary>
    /// <returns></returns>
    Task<List<long>> GetUserOrgIdsAsync();
}
