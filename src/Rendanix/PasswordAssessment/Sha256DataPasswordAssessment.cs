/*
 * Hashes a string's UTF-8 bytes with SHA-256, which gives a 32-byte digest written as 64 lowercase
 * hex characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace Rendanix.PasswordAssessment;

/// <summary>
/// SHA256 评估准则：UTF-8 编码后计算 SHA-256，输出小写十六进制
/// </summary>
public sealed class Sha256DataPasswordAssessment : IDataPasswordAssessment
{
    /// <summary>
    /// 方案名称
    /// </summary>
    public const string ProgramName = "SHA256";

    /// <inheritdoc />
    public string IntegrityProtection(string text)
    {
        // Null is rejected instead of hashed, while an empty string still yields a digest.
        ArgumentNullException.ThrowIfNull(text);
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
    }
}
