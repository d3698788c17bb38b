namespace Rendanix.PasswordAssessment;

/// <summary>
/// 数据密码评估准则工厂
/// </summary>
public class DataPasswordAssessmentFactory : IDataPasswordAssessmentFactory, ISingleton
{
    /// <summary>
    /// SHA256 评估准则（无状态，可共用）
    /// </summary>
    private static readonly Sha256DataPasswordAssessment _sha256 = new();

    /// <inheritdoc />
    /// <exception cref="NotSupportedException">不支持的评估方案</exception>
    public IDataPasswordAssessment Create(string program)
    {
        // An unset program (CryptogramAssessment:AssessmentProgram missing or blank) means SHA256.
        if (string.IsNullOrWhiteSpace(program) || string.Equals(program.Trim(), Sha256DataPasswordAssessment.ProgramName, StringComparison.OrdinalIgnoreCase))
        {
            return _sha256;
        }

        throw new NotSupportedException($"不支持的数据密码评估方案：{program}");
    }
}
