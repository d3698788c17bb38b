namespace Rendanix.Model;

/// <summary>
/// 创建机构实体接口
/// </summary>
public interface ICreateOrgId
{
    /// <summary>
    /// 创建者机构Id
    /// </summary>
    long? CreateOrgId { get; set; }
}
