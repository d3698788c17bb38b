/*
 * Bindable options holding the console-SQL switch and the list of connection entries; after
 * binding, PostConfigure walks every entry and fills in a ConfigId where none was given.
 */
using Rendanix.DataAccess.SqlSugar.Configuration;
using Furion.ConfigurableOptions;
using Microsoft.Extensions.Configuration;

namespace Rendanix.DataAccess.SqlSugar.Options;

public sealed class DbConnectionOptions : IConfigurableOptions<DbConnectionOptions>
{
    public bool EnableConsoleSql { get; set; }

    public List<DbConnectionConfig> ConnectionConfigs { get; set; }

    public void PostConfigure(DbConnectionOptions options, IConfiguration configuration)
    {
        #region 数据配置
        foreach (var dbConfig in options.ConnectionConfigs)
        {
            // 确保 ConfigId 没设置的情况下设置默认值
            if (dbConfig.ConfigId == null || string.IsNullOrWhiteSpace(dbConfig.ConfigId.ToString()))
            {
                // Every entry with a null or blank ConfigId gets this same fixed value.
                dbConfig.ConfigId = "1300000000001";
            }
        }
        #endregion
    }
}
