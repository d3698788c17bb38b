namespace Rendanix.Model;

/// <summary>
/// 租户实体接口
/// </summary>
public interface ITenantId
{
    /// <summary>
    /// 租户Id
    /// </summary>
    long? TenantId { get; set; }
}
