// Stand-in for SqlSugar (SqlSugarCore, not served here): enums, attributes, settings and small value
// types that this library names. Written from how src/ calls them; only those members.
using System.Reflection;
using System.Text;

namespace SqlSugar;

public enum DbType
{
    MySql, SqlServer, Sqlite, Oracle, PostgreSQL, Dm, Kdbndp, Oscar, MySqlConnector, Access, OpenGauss,
    QuestDB, HG, ClickHouse, GBase, Odbc, OceanBaseForOracle, TDengine, GaussDB, OceanBase, Tidb,
    Vastbase, PolarDB, Doris, Xugu, GoldenDB, TDSQLForPGODBC, TDSQL, HANA
}

public enum InitKeyType { Attribute }

public enum OrderByType { Asc, Desc }

public enum DataFilterType { UpdateByObject, InsertByObject }

public enum DiffType { insert, update }

/// <summary>Names the table of an entity class.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public class SugarTable : Attribute
{
    public SugarTable() { }
    public SugarTable(string tableName) => TableName = tableName;
    public string TableName { get; set; }
}

/// <summary>Describes the column of an entity property.</summary>
[AttributeUsage(AttributeTargets.Property, Inherited = true)]
public class SugarColumn : Attribute
{
    public string ColumnName { get; set; }
    public bool IsPrimaryKey { get; set; }
    public bool IsIdentity { get; set; }
    public bool IsNullable { get; set; }
    public bool IsIgnore { get; set; }
    public int Length { get; set; }
    public string ColumnDescription { get; set; }
    public string DefaultValue { get; set; }
}

/// <summary>Binds an entity class to the connection with this config id.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public class TenantAttribute : Attribute
{
    public TenantAttribute(object configId) => this.configId = configId;
#pragma warning disable IDE1006
    public object configId { get; set; }
#pragma warning restore IDE1006
}

/// <summary>Marks an entity whose table is split by date.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public class SplitTableAttribute : Attribute { }

/// <summary>
/// Empty in this stub, so a replica cannot be described; SqlSugar's version carries a
/// ConnectionString and a HitRate for each read replica.
/// </summary>
public class SlaveConnectionConfig { }

public class ConnMoreSettings
{
    public bool IsAutoRemoveDataCache { get; set; }
    public bool IsAutoDeleteQueryFilter { get; set; }
    public bool IsAutoUpdateQueryFilter { get; set; }
    public bool SqlServerCodeFirstNvarchar { get; set; }
    public DbType? DatabaseModel { get; set; }
    public int MaxParameterNameLength { get; set; }
}

public class ConfigureExternalServices
{
    public Action<Type, EntityInfo> EntityNameService { get; set; }
    public Action<PropertyInfo, EntityColumnInfo> EntityService { get; set; }
    public ICacheService DataInfoCacheService { get; set; }
}

public class ConnectionConfig
{
    public object ConfigId { get; set; }
    public DbType DbType { get; set; }
    public string ConnectionString { get; set; }
    /// <summary>
    /// The command layer of this stub never reads this flag and closes a connection it opened
    /// itself after each command run outside a transaction, whereas SqlSugar leaves the connection
    /// open when this is false.
    /// </summary>
    public bool IsAutoCloseConnection { get; set; }
    public InitKeyType InitKeyType { get; set; }
    public ConfigureExternalServices ConfigureExternalServices { get; set; }
    public ConnMoreSettings MoreSettings { get; set; }
    public List<SlaveConnectionConfig> SlaveConnectionConfigs { get; set; }
}

/// <summary>The ORM's data cache (ConfigureExternalServices.DataInfoCacheService).</summary>
public interface ICacheService
{
    void Add<V>(string key, V value);
    void Add<V>(string key, V value, int cacheDurationInSeconds);
    bool ContainsKey<V>(string key);
    V Get<V>(string key);
    IEnumerable<string> GetAllKey<V>();
    V GetOrCreate<V>(string key, Func<V> create, int cacheDurationInSeconds = int.MaxValue);
    void Remove<V>(string key);
}

public class SugarParameter
{
    public SugarParameter(string name, object value)
    {
        ParameterName = name;
        Value = value;
    }
    public string ParameterName { get; set; }
    public object Value { get; set; }
}

public class SqlSugarException : Exception
{
    public SqlSugarException(string message, string sql, object parameters, Exception inner = null) : base(message, inner)
    {
        Sql = sql;
        Parametres = parameters;
    }
    public string Sql { get; set; }
    public object Parametres { get; set; }
}

/// <summary>A value that an async call fills, read after the await.</summary>
public class RefAsync<T>
{
    public RefAsync(T value) => Value = value;
    public T Value { get; set; }
    public static implicit operator RefAsync<T>(T value) => new(value);
    public static implicit operator T(RefAsync<T> value) => value.Value;
}

/// <summary>Process-wide snowflake ids.</summary>
public sealed class SnowFlakeSingle
{
    public static readonly SnowFlakeSingle Instance = new();
    private readonly object _lock = new();
    private long _last;
    private long _sequence;

    public long NextId()
    {
        lock (_lock)
        {
            var ms = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 1288834974657L;
            if (ms < _last) ms = _last;
            if (ms == _last)
            {
                _sequence = (_sequence + 1) & 0xFFF;
                if (_sequence == 0) ms = ++_last;
            }
            else _sequence = 0;
            _last = ms;
            // The worker bits are fixed at 1 here; SqlSugar lets the worker id be chosen through
            // SnowFlakeSingle.WorkId, which this stub lacks.
            return (ms << 22) | (1L << 12) | _sequence;
        }
    }
}

/// <summary>A row of a one-column table; its column is named like the runtime class's SugarColumn.</summary>
public class SingleColumnEntity<T>
{
    [SugarColumn]
    public T ColumnName { get; set; }
}

public class DbTableInfo
{
    public string Name { get; set; }
}

/// <summary>Where the last command was issued from.</summary>
public class StackTraceInfo
{
    public string FirstFileName { get; set; }
    public int FirstLine { get; set; }
    public string FirstMethodName { get; set; }
}

public static class UtilMethods
{
    /// <summary>CreateTime -> create_time.</summary>
    public static string ToUnderLine(string name)
    {
        if (string.IsNullOrEmpty(name)) return name;
        var sb = new StringBuilder();
        for (var i = 0; i < name.Length; i++)
        {
            var c = name[i];
            if (char.IsUpper(c))
            {
                if (i > 0 && name[i - 1] != '_' && (char.IsLower(name[i - 1]) || char.IsDigit(name[i - 1])
                    || (i + 1 < name.Length && char.IsLower(name[i + 1]) && char.IsUpper(name[i - 1]))))
                    sb.Append('_');
                sb.Append(char.ToLowerInvariant(c));
            }
            else sb.Append(c);
        }
        return sb.ToString();
    }

    /// <summary>The SQL with its parameters written in as literals, for logs.</summary>
    public static string GetNativeSql(string sql, SugarParameter[] pars)
    {
        if (sql == null || pars == null || pars.Length == 0) return sql;
        foreach (var p in pars.OrderByDescending(p => p.ParameterName.Length))
            sql = sql.Replace(p.ParameterName, ToLiteral(p.Value));
        return sql;
    }

    private static string ToLiteral(object value) => value switch
    {
        null or DBNull => "NULL",
        bool b => b ? "1" : "0",
        DateTime d => $"'{d:yyyy-MM-dd HH:mm:ss.fff}'",
        string s => "'" + s.Replace("'", "''") + "'",
        IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
        _ => "'" + value.ToString().Replace("'", "''") + "'"
    };
}
