namespace Rendanix.Model;

/// <summary>
/// 软删除标记接口
/// </summary>
public interface IDeleted
{
    /// <summary>
    /// 是否已删除
    /// </summary>
    bool IsDeleted { get; set; }
}
