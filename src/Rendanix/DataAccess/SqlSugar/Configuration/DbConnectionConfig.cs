/*
 * Adds grouped setup switches to the SqlSugar connection config, so each connection entry bound
 * from configuration carries its own database, table and seed flags alongside the standard
 * connection settings.
 */
using System.ComponentModel.DataAnnotations;
using SqlSugar;

namespace Rendanix.DataAccess.SqlSugar.Configuration;

public sealed class DbConnectionConfig : ConnectionConfig
{
    public DbSettings DbSettings { get; set; }

    public TableSettings TableSettings { get; set; }

    public SeedSettings SeedSettings { get; set; }
}

public sealed class DbSettings
{
    public bool EnableInitDb { get; set; }

    public bool EnableDiffLog { get; set; }

    public bool EnableUnderLine { get; set; }
}

public sealed class SeedSettings
{
    public bool EnableInitSeed { get; set; }

    public bool EnableIncreSeed { get; set; }

    public string[] SeedDirectories { get; set; }
}

public sealed class TableSettings
{
    public bool EnableInitTable { get; set; }

    public bool EnableIncreTable { get; set; }

    /// <summary>
    /// Nullable, so an unset value stays null rather than becoming false.
    /// </summary>
    public bool? EnableInitForeignKey { get; set; }
}
