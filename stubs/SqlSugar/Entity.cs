// Stand-in for SqlSugar (SqlSugarCore, not served here): entity metadata read from SugarTable and
// SugarColumn, then handed to the config's EntityNameService / EntityService.
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace SqlSugar;

public class EntityInfo
{
    public string DbTableName { get; set; }
    public bool IsDisabledDelete { get; set; }
    public List<EntityColumnInfo> Columns { get; set; } = new();
}

public class EntityColumnInfo
{
    public PropertyInfo PropertyInfo { get; set; }
    public string PropertyName { get; set; }
    public string DbColumnName { get; set; }
    public bool IsPrimarykey { get; set; }
    public bool IsIdentity { get; set; }
    public bool IsNullable { get; set; }
    public bool IsIgnore { get; set; }
    public int Length { get; set; }
    public string ColumnDescription { get; set; }
    public Type UnderType => Nullable.GetUnderlyingType(PropertyInfo.PropertyType) ?? PropertyInfo.PropertyType;
}

public class EntityMaintenance
{
    private static readonly ConditionalWeakTable<ConnectionConfig, ConcurrentDictionary<Type, EntityInfo>> Cache = new();
    private readonly ConnectionConfig _config;

    internal EntityMaintenance(ConnectionConfig config) => _config = config;

    public EntityInfo GetEntityInfo<T>() => GetEntityInfo(typeof(T));

    public EntityInfo GetEntityInfo(Type type) => Cache.GetOrCreateValue(_config).GetOrAdd(type, Build);

    private EntityInfo Build(Type type)
    {
        var table = type.GetCustomAttribute<SugarTable>(true);
        var info = new EntityInfo
        {
            DbTableName = string.IsNullOrWhiteSpace(table?.TableName) ? type.Name : table.TableName
        };
        var services = _config.ConfigureExternalServices;
        foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (p.GetIndexParameters().Length > 0 || !p.CanRead || !p.CanWrite || !IsScalar(p.PropertyType)) continue;
            var col = p.GetCustomAttribute<SugarColumn>(true);
            var column = new EntityColumnInfo
            {
                PropertyInfo = p,
                PropertyName = p.Name,
                DbColumnName = string.IsNullOrWhiteSpace(col?.ColumnName) ? p.Name : col.ColumnName,
                IsPrimarykey = col?.IsPrimaryKey ?? false,
                IsIdentity = col?.IsIdentity ?? false,
                IsNullable = col?.IsNullable ?? false,
                IsIgnore = col?.IsIgnore ?? false,
                Length = col?.Length ?? 0,
                ColumnDescription = col?.ColumnDescription
            };
            services?.EntityService?.Invoke(p, column);
            info.Columns.Add(column);
        }
        services?.EntityNameService?.Invoke(type, info);
        return info;
    }

    internal static bool IsScalar(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
            || type == typeof(DateTimeOffset) || type == typeof(Guid) || type == typeof(TimeSpan) || type == typeof(byte[]);
    }
}
