namespace Rendanix.Model;

/// <summary>
/// 检索码格式
/// </summary>
public enum RetrievalFormat
{
    /// <summary>
    /// 全拼
    /// </summary>
    All = 0,

    /// <summary>
    /// 首字母
    /// </summary>
    First = 1
}
