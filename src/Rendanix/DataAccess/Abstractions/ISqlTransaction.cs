namespace Rendanix.DataAccess.Abstractions;

/// <summary>
/// 数据库事务标记接口
/// </summary>
public interface ISqlTransaction
{
}
