namespace Rendanix.Model;

/// <summary>
/// 数据实体标记接口
/// </summary>
public interface IDataEntity
{
}
