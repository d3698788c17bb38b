namespace Rendanix.PasswordAssessment;

/// <summary>
/// 数据密码评估准则工厂
/// </summary>
public interface IDataPasswordAssessmentFactory
{
    /// <summary>
    /// 按评估方案名称创建评估准则
    /// </summary>
    /// <param name="program">评估方案名称，为空时使用默认方案（SHA256）</param>
    /// <returns></returns>
    IDataPasswordAssessment Create(string program);
}
