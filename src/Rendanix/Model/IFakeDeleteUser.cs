namespace Rendanix.Model;

/// <summary>
/// 记录删除人的假删除实体接口
/// </summary>
public interface IFakeDeleteUser : IFakeDelete
{
    /// <summary>
    /// 修改人Id
    /// </summary>
    long? ModifyBy { get; set; }
}
