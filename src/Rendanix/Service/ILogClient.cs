using Rendanix.Model.Logs;

namespace Rendanix.Service;

/// <summary>
/// 日志服务客户端
/// </summary>
public interface ILogClient
{
    /// <summary>
    /// 写入差异日志
    /// </summary>
    /// <param name="request">差异日志</param>
    /// <returns></returns>
    Task WriteAsync(WriteDiffLogRequest request);
}
