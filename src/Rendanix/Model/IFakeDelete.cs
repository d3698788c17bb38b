namespace Rendanix.Model;

/// <summary>
/// 假删除实体接口
/// </summary>
public interface IFakeDelete : IDeleted, IDataEntity
{
    /// <summary>
    /// 修改时间
    /// </summary>
    DateTime? ModifyTime { get; set; }
}
