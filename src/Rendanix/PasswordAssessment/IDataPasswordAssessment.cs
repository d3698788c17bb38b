namespace Rendanix.PasswordAssessment;

/// <summary>
/// 数据密码评估准则
/// </summary>
public interface IDataPasswordAssessment
{
    /// <summary>
    /// 完整性保护：计算文本的摘要值
    /// </summary>
    /// <param name="text">原文</param>
    /// <returns>摘要值</returns>
    string IntegrityProtection(string text);
}
