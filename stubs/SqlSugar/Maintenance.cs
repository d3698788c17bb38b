// Stand-in for SqlSugar (SqlSugarCore, not served here): code-first table creation, database
// maintenance, runtime entity classes and bulk copy, on MariaDB/MySQL.
using System.Reflection;
using System.Reflection.Emit;
using MySqlConnector;

namespace SqlSugar;

public class CodeFirstProvider
{
    private readonly SqlSugarProvider _context;
    private readonly bool _split;

    internal CodeFirstProvider(SqlSugarProvider context, bool split = false)
    {
        _context = context;
        _split = split;
    }

    /// <summary>Creates tables named for today's split.</summary>
    public CodeFirstProvider SplitTables() => new(_context, true);

    /// <summary>Creates the entity's table when it is missing.</summary>
    public void InitTables(Type entityType)
    {
        var info = _context.EntityMaintenance.GetEntityInfo(entityType);
        var table = info.DbTableName;
        if (_split)
        {
            var today = DateTime.Today;
            table = table.Contains('{')
                ? table.Replace("{year}", today.ToString("yyyy")).Replace("{month}", today.ToString("MM")).Replace("{day}", today.ToString("dd"))
                : $"{table}_{today:yyyyMMdd}";
        }
        var columns = info.Columns.Where(c => !c.IsIgnore).Select(c =>
            $"`{c.DbColumnName}` {ColumnType(c)} {(c.IsNullable && !c.IsPrimarykey ? "NULL" : "NOT NULL")}{(c.IsIdentity ? " AUTO_INCREMENT" : "")}").ToList();
        var keys = info.Columns.Where(c => c.IsPrimarykey).Select(c => $"`{c.DbColumnName}`").ToList();
        if (keys.Count > 0) columns.Add($"PRIMARY KEY ({string.Join(",", keys)})");
        _context.Ado.ExecuteCommand($"CREATE TABLE IF NOT EXISTS {Rows.Quote(table)} ({string.Join(", ", columns)})");
    }

    private static string ColumnType(EntityColumnInfo column)
    {
        var type = column.UnderType;
        if (type.IsEnum) return "int";
        if (type == typeof(string))
            return column.IsPrimarykey ? "varchar(255)" : column.Length > 0 ? $"varchar({column.Length})" : "longtext";
        return Type.GetTypeCode(type) switch
        {
            TypeCode.Boolean => "tinyint(1)",
            TypeCode.Byte => "tinyint unsigned",
            TypeCode.SByte => "tinyint",
            TypeCode.Int16 => "smallint",
            TypeCode.UInt16 => "smallint unsigned",
            TypeCode.Int32 => "int",
            TypeCode.UInt32 => "int unsigned",
            TypeCode.Int64 => "bigint",
            TypeCode.UInt64 => "bigint unsigned",
            TypeCode.Single => "float",
            TypeCode.Double => "double",
            TypeCode.Decimal => "decimal(18,4)",
            TypeCode.DateTime => "datetime(6)",
            _ when type == typeof(Guid) => "char(36)",
            _ when type == typeof(byte[]) => "longblob",
            _ when type == typeof(TimeSpan) => "time",
            _ when type == typeof(DateTimeOffset) => "datetime(6)",
            _ => "longtext"
        };
    }
}

public interface IDbMaintenance
{
    ISqlSugarClient Context { get; }
    List<DbTableInfo> GetTableInfoList(bool isCache = true);
    bool CreateDatabase(string databaseName = null);
    bool DropTable(string tableName);
}

internal class DbMaintenanceProvider(SqlSugarProvider context) : IDbMaintenance
{
    public ISqlSugarClient Context => context;

    /// <summary>
    /// isCache is ignored in this stub: every call queries information_schema again. SqlSugar
    /// instead keeps the table list in a cache and reuses it while isCache is true.
    /// </summary>
    public List<DbTableInfo> GetTableInfoList(bool isCache = true) => context.AdoProvider
        .Query("SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE()")
        .Select(r => new DbTableInfo { Name = r["TABLE_NAME"]?.ToString() }).ToList();

    /// <summary>Creates the connection string's database (or the named one) when it is missing.</summary>
    public bool CreateDatabase(string databaseName = null)
    {
        var builder = new MySqlConnectionStringBuilder(context.CurrentConnectionConfig.ConnectionString);
        databaseName ??= builder.Database;
        builder.Database = "";
        var server = new SqlSugarClient(new ConnectionConfig { ConfigId = "server", DbType = context.CurrentConnectionConfig.DbType, ConnectionString = builder.ConnectionString });
        server.GetConnection("server").Aop = context.Aop;
        using (server)
            server.Ado.ExecuteCommand($"CREATE DATABASE IF NOT EXISTS `{databaseName.Replace("`", "``")}` CHARACTER SET utf8mb4");
        return true;
    }

    public bool DropTable(string tableName)
    {
        context.Ado.ExecuteCommand($"DROP TABLE IF EXISTS {Rows.Quote(tableName)}");
        return true;
    }
}

/// <summary>Emits entity classes at run time, with their SugarTable / SugarColumn attributes.</summary>
public class DynamicBuilder
{
    private static readonly ModuleBuilder Module = AssemblyBuilder
        .DefineDynamicAssembly(new AssemblyName("SqlSugarDynamicEntities"), AssemblyBuilderAccess.Run).DefineDynamicModule("Entities");

    private TypeBuilder _type;

    public DynamicBuilder CreateClass(string className, SugarTable table)
    {
        lock (Module) _type = Module.DefineType(className, TypeAttributes.Public | TypeAttributes.Class);
        _type.SetCustomAttribute(Attribute(table));
        return this;
    }

    public DynamicBuilder CreateProperty(string propertyName, Type propertyType, SugarColumn column)
    {
        var field = _type.DefineField("_" + propertyName, propertyType, FieldAttributes.Private);
        var property = _type.DefineProperty(propertyName, PropertyAttributes.None, propertyType, null);
        const MethodAttributes accessor = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig;
        var getter = _type.DefineMethod("get_" + propertyName, accessor, propertyType, Type.EmptyTypes);
        var il = getter.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldfld, field);
        il.Emit(OpCodes.Ret);
        var setter = _type.DefineMethod("set_" + propertyName, accessor, null, new[] { propertyType });
        il = setter.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Stfld, field);
        il.Emit(OpCodes.Ret);
        property.SetGetMethod(getter);
        property.SetSetMethod(setter);
        if (column != null) property.SetCustomAttribute(Attribute(column));
        return this;
    }

    public Type BuilderType()
    {
        lock (Module) return _type.CreateType();
    }

    /// <summary>Writes an attribute instance's non-default settable properties.</summary>
    private static CustomAttributeBuilder Attribute(Attribute attribute)
    {
        var type = attribute.GetType();
        var blank = Activator.CreateInstance(type);
        var properties = type.GetProperties().Where(p => p.CanWrite && p.DeclaringType != typeof(Attribute) && !Equals(p.GetValue(attribute), p.GetValue(blank))).ToArray();
        return new CustomAttributeBuilder(type.GetConstructor(Type.EmptyTypes), Array.Empty<object>(), properties, properties.Select(p => p.GetValue(attribute)).ToArray());
    }
}

public interface IFastest<T> where T : class, new()
{
    IFastest<T> AS(string tableName);
    int BulkCopy(List<T> datas);
}

internal class FastestProvider<T>(SqlSugarProvider context) : IFastest<T> where T : class, new()
{
    private string _tableName;

    public IFastest<T> AS(string tableName)
    {
        _tableName = tableName;
        return this;
    }

    /// <summary>
    /// The rows go through an ordinary Insertable insert, not through the database's bulk-load path
    /// that SqlSugar's Fastest uses. An empty list returns 0 before any command is sent.
    /// </summary>
    public int BulkCopy(List<T> datas) => datas.Count == 0 ? 0 : context.Insertable(datas).AS(_tableName).ExecuteCommand();
}
