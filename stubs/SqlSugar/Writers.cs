// Stand-in for SqlSugar (SqlSugarCore, not served here): inserts, updates and deletes as
// parameterised SQL, with the DataExecuting AOP per column, query filters and the diff-log event.
using System.Diagnostics;
using System.Linq.Expressions;

namespace SqlSugar;

public interface IInsertable<T>
{
    IInsertable<T> AS(string tableName);
    IInsertable<T> EnableDiffLogEvent(object businessData = null);
    int ExecuteCommand();
    Task<int> ExecuteCommandAsync(CancellationToken token = default);
    List<long> ExecuteReturnSnowflakeIdList();
}

public interface IUpdateable<T>
{
    UpdateBuilder UpdateBuilder { get; }
    IUpdateable<T> AS(string tableName);
    IUpdateable<T> EnableDiffLogEvent(object businessData = null);
    IUpdateable<T> IgnoreColumns(bool ignoreAllNullColumns, bool isOffIdentity = false, bool ignoreAllDefaultValue = false);
    IUpdateable<T> ReSetValue(Action<T> setValue);
    IUpdateable<T> UpdateColumns(Expression<Func<T, object>> columns);
    IUpdateable<T> SetColumns(Expression<Func<T, T>> columns, bool appendColumnsByDataFilter = false);
    IUpdateable<T> Where(Expression<Func<T, bool>> expression);
    int ExecuteCommand();
    Task<int> ExecuteCommandAsync(CancellationToken token = default);
}

public interface IDeleteable<T>
{
    IDeleteable<T> AS(string tableName);
    IDeleteable<T> Where(Expression<Func<T, bool>> expression);
    int ExecuteCommand();
    Task<int> ExecuteCommandAsync(CancellationToken token = default);
}

public class UpdateBuilder
{
    /// <summary>When set, only these properties (or columns) are written.</summary>
    public List<string> UpdateColumns { get; set; }
}

/// <summary>What inserts, updates and deletes share: table, columns, diff log.</summary>
internal abstract class Writer<T>(SqlSugarProvider context)
{
    protected readonly SqlSugarProvider Context = context;
    protected readonly EntityInfo Info = context.EntityMaintenance.GetEntityInfo(typeof(T));
    protected string TableName;
    protected bool DiffLog;
    protected object BusinessData;
    protected string LastSql;
    protected SugarParameter[] LastParameters;

    protected string Table => Rows.TableOf(Context, typeof(T), TableName);
    protected IEnumerable<EntityColumnInfo> Columns => Info.Columns.Where(c => !c.IsIgnore);
    protected IEnumerable<EntityColumnInfo> Keys => Info.Columns.Where(c => c.IsPrimarykey);

    protected int Execute(string sql, List<SugarParameter> parameters)
    {
        LastSql = sql;
        LastParameters = parameters.ToArray();
        return Context.Ado.ExecuteCommand(sql, LastParameters);
    }

    protected static SugarParameter Parameter(List<SugarParameter> parameters, object value)
    {
        var p = new SugarParameter("@p" + parameters.Count, value);
        parameters.Add(p);
        return p;
    }

    protected string KeyCondition(object entity, List<SugarParameter> parameters)
        => string.Join(" AND ", Keys.Select(k => $"`{k.DbColumnName}` = {Parameter(parameters, k.PropertyInfo.GetValue(entity)).ParameterName}"));

    /// <summary>Stored rows, as new entities, by key.</summary>
    protected Dictionary<string, T> ByKey(List<Dictionary<string, object>> rows) => rows.Select(r => Rows.Materialize<T>(Info, r))
        .GroupBy(r => Rows.KeyOf(Info, r)).ToDictionary(g => g.Key, g => g.First());

    protected DiffLogTableInfo DiffRow(object entity) => new()
    {
        TableName = Table,
        Columns = Columns.Select(c => new DiffLogColumnInfo
        {
            ColumnName = c.DbColumnName,
            ColumnDescription = c.ColumnDescription,
            IsPrimaryKey = c.IsPrimarykey,
            Value = entity == null ? null : c.PropertyInfo.GetValue(entity)
        }).ToList()
    };

    protected void RaiseDiff(DiffType type, List<DiffLogTableInfo> before, List<DiffLogTableInfo> after, TimeSpan elapsed)
    {
        if (!DiffLog || Context.Aop.OnDiffLogEvent == null || after.Count == 0) return;
        Context.Aop.OnDiffLogEvent(new DiffLogModel
        {
            DiffType = type,
            BeforeData = before,
            AfterData = after,
            BusinessData = BusinessData,
            Sql = LastSql,
            Parameters = LastParameters,
            Time = elapsed
        });
    }

    /// <summary>Runs DataExecuting for each column of the entity; returns the properties it set.</summary>
    protected HashSet<string> RunDataExecuting(object entity, DataFilterType type)
    {
        var set = new HashSet<string>();
        var handler = Context.Aop.DataExecuting;
        if (handler == null) return set;
        foreach (var column in Columns)
            handler(column.PropertyInfo.GetValue(entity), new DataFilterModel { OperationType = type, EntityColumnInfo = column, EntityValue = entity, SetColumns = set });
        return set;
    }
}

internal class InsertableProvider<T>(SqlSugarProvider context, List<T> entities) : Writer<T>(context), IInsertable<T>
{
    public IInsertable<T> AS(string tableName) { TableName = tableName; return this; }
    public IInsertable<T> EnableDiffLogEvent(object businessData = null) { DiffLog = true; BusinessData = businessData; return this; }

    public int ExecuteCommand()
    {
        var watch = Stopwatch.StartNew();
        var count = 0;
        foreach (var entity in entities)
        {
            RunDataExecuting(entity, DataFilterType.InsertByObject);
            var columns = Columns.Where(c => !c.IsIdentity).ToList();
            var parameters = new List<SugarParameter>();
            var values = columns.Select(c => Parameter(parameters, c.PropertyInfo.GetValue(entity)).ParameterName).ToList();
            // Names are always quoted with backticks, whatever the database type. Each entity gets
            // its own INSERT statement. SqlSugar quotes names for the configured database and
            // sends a list as one batched insert.
            var sql = $"INSERT INTO {Rows.Quote(Table)} ({string.Join(",", columns.Select(c => $"`{c.DbColumnName}`"))}) VALUES ({string.Join(",", values)})";
            var identity = Keys.FirstOrDefault(k => k.IsIdentity);
            if (identity == null) count += Execute(sql, parameters);
            else
            {
                LastSql = sql;
                LastParameters = parameters.ToArray();
                // The new identity is always read with LAST_INSERT_ID(), whatever the database
                // type, where SqlSugar uses the statement of the configured database.
                var id = Context.AdoProvider.ExecuteScalar(sql + "; SELECT LAST_INSERT_ID();", LastParameters);
                identity.PropertyInfo.SetValue(entity, ValueConverter.To(id, identity.PropertyInfo.PropertyType));
                count++;
            }
        }
        Rows.RemoveDataCache(Context, Table);
        RaiseDiff(DiffType.insert, entities.Select(_ => DiffRow(null)).ToList(), entities.Select(e => DiffRow(e)).ToList(), watch.Elapsed);
        return count;
    }

    public Task<int> ExecuteCommandAsync(CancellationToken token = default)
    {
        // The insert runs synchronously and a completed task is returned, unlike SqlSugar, which
        // executes the command asynchronously. The token is checked only once, before any work
        // starts.
        token.ThrowIfCancellationRequested();
        return Task.FromResult(ExecuteCommand());
    }

    /// <summary>Gives each entity without a long key a snowflake id, inserts, returns the ids.</summary>
    public List<long> ExecuteReturnSnowflakeIdList()
    {
        var key = Keys.FirstOrDefault(k => k.UnderType == typeof(long)) ?? throw new SqlSugarException("The entity has no long key.", null, null);
        foreach (var entity in entities)
        {
            if (Convert.ToInt64(key.PropertyInfo.GetValue(entity) ?? 0L) == 0)
                key.PropertyInfo.SetValue(entity, SnowFlakeSingle.Instance.NextId());
        }
        ExecuteCommand();
        return entities.Select(e => Convert.ToInt64(key.PropertyInfo.GetValue(e))).ToList();
    }
}

internal class UpdateableProvider<T>(SqlSugarProvider context, List<T> entities) : Writer<T>(context), IUpdateable<T>
{
    private readonly List<Func<T, bool>> _wheres = new();
    private Action<T> _reset;
    private Func<T, T> _setColumns;
    private List<string> _setColumnNames;
    private bool _appendByDataFilter;
    private List<string> _onlyColumns;
    private bool _ignoreNull;

    public UpdateBuilder UpdateBuilder { get; } = new();
    public IUpdateable<T> AS(string tableName) { TableName = tableName; return this; }
    public IUpdateable<T> EnableDiffLogEvent(object businessData = null) { DiffLog = true; BusinessData = businessData; return this; }
    /// <summary>
    /// isOffIdentity and ignoreAllDefaultValue are ignored here. In SqlSugar, ignoreAllDefaultValue
    /// also leaves out columns that hold their type's default value.
    /// </summary>
    public IUpdateable<T> IgnoreColumns(bool ignoreAllNullColumns, bool isOffIdentity = false, bool ignoreAllDefaultValue = false) { _ignoreNull = ignoreAllNullColumns; return this; }
    public IUpdateable<T> ReSetValue(Action<T> setValue) { _reset = setValue; return this; }
    public IUpdateable<T> Where(Expression<Func<T, bool>> expression) { _wheres.Add(expression.Compile()); return this; }

    public IUpdateable<T> UpdateColumns(Expression<Func<T, object>> columns)
    {
        _onlyColumns = MemberNames(columns.Body);
        return this;
    }

    public IUpdateable<T> SetColumns(Expression<Func<T, T>> columns, bool appendColumnsByDataFilter = false)
    {
        _setColumnNames = MemberNames(columns.Body);
        _setColumns = columns.Compile();
        _appendByDataFilter = appendColumnsByDataFilter;
        return this;
    }

    private static List<string> MemberNames(Expression body)
    {
        while (body is UnaryExpression unary) body = unary.Operand;
        return body switch
        {
            NewExpression n => n.Members?.Select(m => m.Name).ToList() ?? n.Arguments.OfType<MemberExpression>().Select(m => m.Member.Name).ToList(),
            MemberInitExpression init => init.Bindings.Select(b => b.Member.Name).ToList(),
            MemberExpression m => new List<string> { m.Member.Name },
            _ => throw new NotSupportedException($"Column list {body} is not supported.")
        };
    }

    public int ExecuteCommand()
    {
        var watch = Stopwatch.StartNew();
        var filtered = Context.CurrentConnectionConfig.MoreSettings?.IsAutoUpdateQueryFilter == true
            && Context.QueryFilter.Items.Any(f => f.AppliesTo(typeof(T)));
        // One read of the table serves the filters, the rows to update and the diff's before rows.
        var stored = filtered || DiffLog || entities == null ? Rows.Query(Context, typeof(T), TableName) : null;
        var allowed = filtered ? Rows.Filter(Context, ByKey(stored).Values.ToList()).Select(r => Rows.KeyOf(Info, r)).ToHashSet() : null;
        var before = DiffLog ? ByKey(stored) : null;
        var targets = entities ?? ByKey(stored).Values.ToList();
        targets = targets.Where(t => _wheres.All(w => w(t)) && (allowed == null || allowed.Contains(Rows.KeyOf(Info, t)))).ToList();
        var count = 0;
        foreach (var entity in targets)
        {
            _reset?.Invoke(entity);
            HashSet<string> names;
            if (_setColumns == null)
            {
                RunDataExecuting(entity, DataFilterType.UpdateByObject);
                names = Columns.Where(c => !c.IsPrimarykey && !c.IsIdentity).Select(c => c.PropertyName).ToHashSet();
            }
            else
            {
                var values = _setColumns(entity);
                foreach (var name in _setColumnNames)
                {
                    var property = typeof(T).GetProperty(name);
                    property.SetValue(entity, property.GetValue(values));
                }
                names = _setColumnNames.ToHashSet();
                if (_appendByDataFilter) names.UnionWith(RunDataExecuting(entity, DataFilterType.UpdateByObject));
            }
            var columns = Columns.Where(c => names.Contains(c.PropertyName) && !c.IsPrimarykey
                && (_onlyColumns == null || _onlyColumns.Contains(c.PropertyName))
                && (UpdateBuilder.UpdateColumns is not { Count: > 0 } only || only.Any(o => o.Equals(c.PropertyName, StringComparison.OrdinalIgnoreCase) || o.Equals(c.DbColumnName, StringComparison.OrdinalIgnoreCase)))
                && !(_ignoreNull && c.PropertyInfo.GetValue(entity) == null)).ToList();
            if (columns.Count == 0) continue;
            var parameters = new List<SugarParameter>();
            var set = string.Join(",", columns.Select(c => $"`{c.DbColumnName}` = {Parameter(parameters, c.PropertyInfo.GetValue(entity)).ParameterName}"));
            count += Execute($"UPDATE {Rows.Quote(Table)} SET {set} WHERE {KeyCondition(entity, parameters)}", parameters);
        }
        Rows.RemoveDataCache(Context, Table);
        if (DiffLog)
        {
            var after = ByKey(Rows.Query(Context, typeof(T), TableName));
            var keys = targets.Select(t => Rows.KeyOf(Info, t)).Where(k => before.ContainsKey(k) && after.ContainsKey(k)).ToList();
            RaiseDiff(DiffType.update, keys.Select(k => DiffRow(before[k])).ToList(), keys.Select(k => DiffRow(after[k])).ToList(), watch.Elapsed);
        }
        return count;
    }

    public Task<int> ExecuteCommandAsync(CancellationToken token = default)
    {
        // As with inserts, the update runs synchronously and a completed task is returned, where
        // SqlSugar executes asynchronously.
        token.ThrowIfCancellationRequested();
        return Task.FromResult(ExecuteCommand());
    }
}

internal class DeleteableProvider<T>(SqlSugarProvider context, List<T> entities) : Writer<T>(context), IDeleteable<T>
{
    private readonly List<Func<T, bool>> _wheres = new();

    public IDeleteable<T> AS(string tableName) { TableName = tableName; return this; }
    public IDeleteable<T> Where(Expression<Func<T, bool>> expression) { _wheres.Add(expression.Compile()); return this; }

    public int ExecuteCommand()
    {
        var filtered = Context.CurrentConnectionConfig.MoreSettings?.IsAutoDeleteQueryFilter == true;
        var rows = Rows.Read<T>(Context, TableName, applyFilters: filtered);
        var wanted = entities?.Select(e => Rows.KeyOf(Info, e)).ToHashSet();
        var count = 0;
        // The rows to delete are picked in memory from the whole table and removed one statement
        // each, by key. SqlSugar puts the Where condition into one DELETE.
        foreach (var row in rows.Where(r => _wheres.All(w => w(r)) && (wanted == null || wanted.Contains(Rows.KeyOf(Info, r)))))
        {
            var parameters = new List<SugarParameter>();
            count += Execute($"DELETE FROM {Rows.Quote(Table)} WHERE {KeyCondition(row, parameters)}", parameters);
        }
        Rows.RemoveDataCache(Context, Table);
        return count;
    }

    public Task<int> ExecuteCommandAsync(CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        return Task.FromResult(ExecuteCommand());
    }
}
