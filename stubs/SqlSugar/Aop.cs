// Stand-in for SqlSugar (SqlSugarCore, not served here): AOP events, the data-executing model, the
// diff-log model and the query filters, as src/ uses them.
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar;

public class AopProvider
{
    public Action<string, SugarParameter[]> OnLogExecuting { get; set; }
    public Action<string, SugarParameter[]> OnLogExecuted { get; set; }
    public Action<SqlSugarException> OnError { get; set; }
    public Action<object, DataFilterModel> DataExecuting { get; set; }
    public Action<DiffLogModel> OnDiffLogEvent { get; set; }

    internal AopProvider Clone() => (AopProvider)MemberwiseClone();
}

/// <summary>One column of one entity about to be inserted or updated.</summary>
public class DataFilterModel
{
    internal HashSet<string> SetColumns { get; set; }
    public DataFilterType OperationType { get; set; }
    public EntityColumnInfo EntityColumnInfo { get; set; }
    public dynamic EntityValue { get; set; }
    public string PropertyName => EntityColumnInfo.PropertyName;

    /// <summary>Writes the value, converted to the property's type, and marks the column as set.</summary>
    public void SetValue(object value)
    {
        EntityColumnInfo.PropertyInfo.SetValue((object)EntityValue, ValueConverter.To(value, EntityColumnInfo.PropertyInfo.PropertyType));
        SetColumns?.Add(EntityColumnInfo.PropertyName);
    }

    public T GetAttribute<T>() where T : Attribute => EntityColumnInfo.PropertyInfo.GetCustomAttribute<T>(true);
}

public class DiffLogColumnInfo
{
    public string ColumnName { get; set; }
    public string ColumnDescription { get; set; }
    public object Value { get; set; }
    public bool IsPrimaryKey { get; set; }
}

public class DiffLogTableInfo
{
    public string TableName { get; set; }
    public string TableDescription { get; set; }
    public List<DiffLogColumnInfo> Columns { get; set; }
}

public class DiffLogModel
{
    public List<DiffLogTableInfo> AfterData { get; set; }
    public List<DiffLogTableInfo> BeforeData { get; set; }
    public SugarParameter[] Parameters { get; set; }
    public string Sql { get; set; }
    public TimeSpan? Time { get; set; }
    public object BusinessData { get; set; }
    public DiffType DiffType { get; set; }
}

/// <summary>A query filter: a condition over an entity type or an interface it implements.</summary>
public class TableFilterItem<T>
{
    private Func<object, bool> _compiled;

    public TableFilterItem(Type entityType, LambdaExpression expression)
    {
        type = entityType;
        FilterValue = expression;
    }

#pragma warning disable IDE1006
    internal Type type { get; }
#pragma warning restore IDE1006
    public LambdaExpression FilterValue { get; }

    internal bool AppliesTo(Type entityType) => type.IsAssignableFrom(entityType);

    internal bool Test(object row)
    {
        if (_compiled == null)
        {
            var p = Expression.Parameter(typeof(object));
            var parameter = FilterValue.Parameters[0];
            var body = new ParameterSwap(parameter, Expression.Convert(p, parameter.Type)).Visit(FilterValue.Body);
            _compiled = Expression.Lambda<Func<object, bool>>(body, p).Compile();
        }
        return _compiled(row);
    }
}

public class QueryFilterProvider
{
    private List<TableFilterItem<object>> _items = new();
    private List<TableFilterItem<object>> _backup;

    internal IEnumerable<TableFilterItem<object>> Items => _items;

    public QueryFilterProvider AddTableFilter<T>(Expression<Func<T, bool>> expression)
    {
        _items.Add(new TableFilterItem<object>(typeof(T), expression));
        return this;
    }

    public QueryFilterProvider AddTableFilter(Type type, LambdaExpression expression)
    {
        _items.Add(new TableFilterItem<object>(type, expression));
        return this;
    }

    public QueryFilterProvider Add(TableFilterItem<object> item)
    {
        _items.Add(item);
        return this;
    }

    public void ClearAndBackup()
    {
        _backup = _items;
        _items = new();
    }

    public void Restore()
    {
        if (_backup != null) _items = _backup;
        _backup = null;
    }

    internal QueryFilterProvider Clone() => new() { _items = new(_items) };
}

internal sealed class ParameterSwap(ParameterExpression from, Expression to) : ExpressionVisitor
{
    protected override Expression VisitParameter(ParameterExpression node) => node == from ? to : base.VisitParameter(node);
}

/// <summary>Converts values to a property's type.</summary>
internal static class ValueConverter
{
    public static object To(object value, Type type)
    {
        var under = Nullable.GetUnderlyingType(type);
        if (value == null || value is DBNull)
            return under != null || !type.IsValueType ? null : Activator.CreateInstance(type);
        var target = under ?? type;
        if (target.IsInstanceOfType(value)) return value;
        if (target.IsEnum) return value is string s ? Enum.Parse(target, s) : Enum.ToObject(target, Convert.ToInt64(value));
        if (target == typeof(Guid)) return value is byte[] b ? new Guid(b) : Guid.Parse(value.ToString());
        if (target == typeof(bool) && value is string str) return str == "1" || bool.Parse(str);
        if (target == typeof(DateTimeOffset) && value is DateTime dt) return new DateTimeOffset(dt);
        if (target == typeof(TimeSpan)) return TimeSpan.Parse(value.ToString());
        if (value is string text && target != typeof(string) && string.IsNullOrWhiteSpace(text))
            return under != null ? null : Activator.CreateInstance(target);
        return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
    }
}
