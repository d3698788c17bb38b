// Stand-in for SqlSugar (SqlSugarCore, not served here): queries. A query loads its table with
// SELECT * and then filters, orders, pages, projects and joins in memory with compiled expressions.
using System.Linq.Expressions;
using System.Reflection;
using Mapster;

namespace SqlSugar;

public interface ISugarQueryable<T>
{
    ISqlSugarClient Context { get; }
    ISugarQueryable<T> AS(string tableName);
    ISugarQueryable<T> AS<TTable>(string tableName);
    ISugarQueryable<T> Where(Expression<Func<T, bool>> expression);
    ISugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc);
    ISugarQueryable<T> OrderByIF(bool isOrderBy, string orderByFields);
    ISugarQueryable<T> ClearFilter<TFilter>();
    ISugarQueryable<TResult> Select<TResult>();
    ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> expression);
    ISugarQueryable<T, T2> InnerJoin<T2>(ISugarQueryable<T2> joinQueryable, Expression<Func<T, T2, bool>> joinExpression);
    bool Any();
    Task<bool> AnyAsync(CancellationToken token = default);
    T Single(Expression<Func<T, bool>> expression);
    Task<T> SingleAsync(Expression<Func<T, bool>> expression);
    T First(Expression<Func<T, bool>> expression);
    Task<T> FirstAsync(Expression<Func<T, bool>> expression, CancellationToken token = default);
    List<T> ToList();
    Task<List<T>> ToListAsync(CancellationToken token = default);
    List<T> ToPageList(int pageNumber, int pageSize, ref int totalNumber);
    Task<List<T>> ToPageListAsync(int pageNumber, int pageSize, RefAsync<int> totalNumber, CancellationToken token = default);
}

public interface ISugarQueryable<T, T2>
{
    ISugarQueryable<T, T2> AS<TTable>(string tableName);
    Task<List<T>> ToListAsync(CancellationToken token = default);
}

internal class SugarQueryable<T> : ISugarQueryable<T>
{
    private readonly SqlSugarProvider _context;
    private readonly Func<List<T>> _source;
    private readonly List<Func<T, bool>> _wheres = new();
    private readonly List<(Func<T, object> Key, bool Desc)> _orders = new();
    private readonly List<Type> _clearedFilters = new();
    private string _tableName;

    public SugarQueryable(SqlSugarProvider context, Func<List<T>> source = null)
    {
        _context = context;
        _source = source;
    }

    public ISqlSugarClient Context => _context;

    public ISugarQueryable<T> AS(string tableName)
    {
        _tableName = tableName;
        return this;
    }

    public ISugarQueryable<T> AS<TTable>(string tableName) => typeof(TTable) == typeof(T) ? AS(tableName) : this;

    public ISugarQueryable<T> Where(Expression<Func<T, bool>> expression)
    {
        _wheres.Add(expression.Compile());
        return this;
    }

    /// <summary>Orders by the member the expression names, as a SQL translation would read it.</summary>
    public ISugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc)
    {
        var body = expression.Body;
        while (body is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked } unary) body = unary.Operand;
        Func<T, object> key;
        if (body is MemberExpression member && typeof(T).GetProperty(member.Member.Name) is { } property)
            key = x => property.GetValue(x);
        else
            key = expression.Compile();
        _orders.Add((key, type == OrderByType.Desc));
        return this;
    }

    /// <summary>Takes SQL order text such as "create_time DESC, u.Id ASC".</summary>
    public ISugarQueryable<T> OrderByIF(bool isOrderBy, string orderByFields)
    {
        if (!isOrderBy || string.IsNullOrWhiteSpace(orderByFields)) return this;
        var columns = _context.EntityMaintenance.GetEntityInfo<T>().Columns;
        foreach (var part in orderByFields.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var words = part.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var name = words[0].Split('.').Last().Trim('`', '[', ']', '"');
            var column = columns.FirstOrDefault(c => c.DbColumnName.Equals(name, StringComparison.OrdinalIgnoreCase))
                ?? columns.FirstOrDefault(c => c.PropertyName.Equals(name, StringComparison.OrdinalIgnoreCase))
                ?? throw new SqlSugarException($"Unknown column '{name}' in 'order clause'", orderByFields, null);
            var desc = words.Length > 1 && words[1].Equals("DESC", StringComparison.OrdinalIgnoreCase);
            _orders.Add((x => column.PropertyInfo.GetValue(x), desc));
        }
        return this;
    }

    public ISugarQueryable<T> ClearFilter<TFilter>()
    {
        _clearedFilters.Add(typeof(TFilter));
        return this;
    }

    public ISugarQueryable<TResult> Select<TResult>() => new SugarQueryable<TResult>(_context, () => ToList().Select(x => x.Adapt<TResult>()).ToList());

    public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> expression)
    {
        var select = expression.Compile();
        return new SugarQueryable<TResult>(_context, () => ToList().Select(select).ToList());
    }

    public ISugarQueryable<T, T2> InnerJoin<T2>(ISugarQueryable<T2> joinQueryable, Expression<Func<T, T2, bool>> joinExpression)
        => new JoinQueryable<T, T2>(this, joinQueryable, joinExpression.Compile());

    /// <summary>
    /// The whole table is read and filtered in memory before Any checks for a row. SqlSugar instead
    /// sends one SQL query that stops at the first matching row.
    /// </summary>
    public bool Any() => Load().Any();
    /// <summary>
    /// The token is ignored and the work runs synchronously, unlike SqlSugar, which passes the
    /// token to its async query.
    /// </summary>
    public Task<bool> AnyAsync(CancellationToken token = default) => Task.FromResult(Any());

    public T Single(Expression<Func<T, bool>> expression)
    {
        Where(expression);
        var rows = ToList();
        if (rows.Count > 1) throw new SqlSugarException("Single: the query returned more than one row.", null, null);
        return rows.FirstOrDefault();
    }

    public Task<T> SingleAsync(Expression<Func<T, bool>> expression) => Task.FromResult(Single(expression));

    public T First(Expression<Func<T, bool>> expression)
    {
        Where(expression);
        return ToList().FirstOrDefault();
    }

    public Task<T> FirstAsync(Expression<Func<T, bool>> expression, CancellationToken token = default) => Task.FromResult(First(expression));

    public List<T> ToList()
    {
        IEnumerable<T> rows = Load();
        IOrderedEnumerable<T> ordered = null;
        foreach (var (key, desc) in _orders)
        {
            var comparer = Comparer<object>.Default;
            ordered = ordered == null
                ? desc ? rows.OrderByDescending(key, comparer) : rows.OrderBy(key, comparer)
                : desc ? ordered.ThenByDescending(key, comparer) : ordered.ThenBy(key, comparer);
        }
        return (ordered ?? rows).ToList();
    }

    /// <summary>
    /// The token is checked once, before the query runs, and the query then runs synchronously; it
    /// cannot be cancelled once started.
    /// </summary>
    public Task<List<T>> ToListAsync(CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        return Task.FromResult(ToList());
    }

    /// <summary>
    /// Paging happens in memory, on the fully loaded and ordered list. SqlSugar instead sends a
    /// COUNT query and a LIMIT/OFFSET query. For example, pageNumber 2 with pageSize 10 skips 10
    /// rows and takes rows 11 to 20.
    /// </summary>
    public List<T> ToPageList(int pageNumber, int pageSize, ref int totalNumber)
    {
        var rows = ToList();
        totalNumber = rows.Count;
        return rows.Skip((Math.Max(pageNumber, 1) - 1) * pageSize).Take(pageSize).ToList();
    }

    public Task<List<T>> ToPageListAsync(int pageNumber, int pageSize, RefAsync<int> totalNumber, CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        var total = 0;
        var rows = ToPageList(pageNumber, pageSize, ref total);
        totalNumber.Value = total;
        return Task.FromResult(rows);
    }

    /// <summary>The rows after query filters and conditions, unordered.</summary>
    private IEnumerable<T> Load()
    {
        var rows = _source != null ? _source() : Rows.Read<T>(_context, _tableName, _clearedFilters);
        return _wheres.Aggregate((IEnumerable<T>)rows, (current, where) => current.Where(where));
    }
}

internal class JoinQueryable<T, T2>(SugarQueryable<T> left, ISugarQueryable<T2> right, Func<T, T2, bool> on) : ISugarQueryable<T, T2>
{
    public ISugarQueryable<T, T2> AS<TTable>(string tableName)
    {
        if (typeof(TTable) == typeof(T2)) right.AS(tableName);
        else left.AS<TTable>(tableName);
        return this;
    }

    /// <summary>
    /// Each left row appears at most once, however many right rows match it. An SQL inner join
    /// would instead repeat the left row once for each matching right row.
    /// </summary>
    public List<T> ToList()
    {
        var others = right.ToList();
        return left.ToList().Where(l => others.Any(r => on(l, r))).ToList();
    }

    public Task<List<T>> ToListAsync(CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        return Task.FromResult(ToList());
    }
}

/// <summary>Reads tables into entities and applies the query filters.</summary>
internal static class Rows
{
    public static string Quote(string tableName)
    {
        var dot = tableName.IndexOf('.');
        return dot < 0 ? $"`{tableName}`" : $"`{tableName[..dot]}`.`{tableName[(dot + 1)..]}`";
    }

    public static string TableOf(SqlSugarProvider context, Type type, string tableName)
        => tableName ?? context.EntityMaintenance.GetEntityInfo(type).DbTableName;

    public static List<T> Read<T>(SqlSugarProvider context, string tableName, IEnumerable<Type> clearedFilters = null, bool applyFilters = true)
    {
        var info = context.EntityMaintenance.GetEntityInfo(typeof(T));
        var list = Query(context, typeof(T), tableName).Select(row => Materialize<T>(info, row)).ToList();
        return applyFilters ? Filter(context, list, clearedFilters) : list;
    }

    public static List<Dictionary<string, object>> Query(SqlSugarProvider context, Type type, string tableName)
        => context.AdoProvider.Query($"SELECT * FROM {Quote(TableOf(context, type, tableName))}");

    /// <summary>The rows that the query filters for the entity type let through.</summary>
    public static List<T> Filter<T>(SqlSugarProvider context, List<T> rows, IEnumerable<Type> clearedFilters = null)
    {
        var filters = context.QueryFilter.Items
            .Where(f => f.AppliesTo(typeof(T)) && clearedFilters?.Any(c => c.IsAssignableFrom(f.type)) != true).ToList();
        return filters.Count == 0 ? rows : rows.Where(row => filters.All(f => f.Test(row))).ToList();
    }

    public static T Materialize<T>(EntityInfo info, Dictionary<string, object> row)
    {
        var entity = Activator.CreateInstance<T>();
        foreach (var column in info.Columns.Where(c => !c.IsIgnore))
        {
            if (row.TryGetValue(column.DbColumnName, out var value))
                column.PropertyInfo.SetValue(entity, ValueConverter.To(value, column.PropertyInfo.PropertyType));
        }
        return entity;
    }

    public static string KeyOf(EntityInfo info, object entity)
        => string.Join("|", info.Columns.Where(c => c.IsPrimarykey).Select(c => Convert.ToString(c.PropertyInfo.GetValue(entity), System.Globalization.CultureInfo.InvariantCulture)));

    /// <summary>Removes the data-cache keys that name the table, when the config asks for it.</summary>
    public static void RemoveDataCache(SqlSugarProvider context, string tableName)
    {
        var config = context.CurrentConnectionConfig;
        var cache = config.ConfigureExternalServices?.DataInfoCacheService;
        if (config.MoreSettings?.IsAutoRemoveDataCache != true || cache == null) return;
        var bare = tableName.Split('.').Last();
        foreach (var key in cache.GetAllKey<string>().Where(k => k.Contains(bare, StringComparison.OrdinalIgnoreCase)).ToList())
            cache.Remove<string>(key);
    }
}
