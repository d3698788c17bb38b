using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar;

/// <summary>
/// SqlSugar 过滤器扩展
/// </summary>
public static class SqlSugarFilterExtension
{
    /// <summary>
    /// 整数类型（按 long 比较）
    /// </summary>
    private static readonly HashSet<Type> _integerTypes =
    [
        typeof(sbyte), typeof(byte), typeof(short), typeof(ushort),
        typeof(int), typeof(uint), typeof(long), typeof(ulong)
    ];

    /// <summary>
    /// 构建过滤条件：实体中标记了 <typeparamref name="TAttribute"/> 的属性值在 <paramref name="ids"/> 中时数据可见
    /// </summary>
    /// <param name="entityType">实体类型</param>
    /// <param name="ids">允许的Id集合</param>
    /// <typeparam name="TAttribute">标记属性的特性</typeparam>
    /// <returns>参数为 <paramref name="entityType"/>、返回 bool 的表达式；没有标记属性时恒为 false</returns>
    /// <exception cref="NotSupportedException">标记的属性类型既不是整数也不是字符串</exception>
    public static LambdaExpression GetConditionExpression<TAttribute>(Type entityType, IEnumerable<long> ids) where TAttribute : Attribute
    {
        ArgumentNullException.ThrowIfNull(entityType);

        var idList = ids?.Distinct().ToList() ?? new List<long>();
        var parameter = Expression.Parameter(entityType, "u");
        Expression body = null;

        var properties = entityType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && Attribute.IsDefined(p, typeof(TAttribute), true));
        foreach (var property in properties)
        {
            var condition = BuildContains(Expression.Property(parameter, property), idList);
            body = body == null ? condition : Expression.OrElse(body, condition);
        }

        // With no marked property no row is visible.
        body ??= Expression.Constant(false);

        return Expression.Lambda(body, parameter);
    }

    /// <summary>
    /// 构建 ids.Contains(属性值) 表达式；属性值为 null 时不匹配
    /// </summary>
    /// <param name="member">属性访问表达式</param>
    /// <param name="ids">允许的Id集合</param>
    /// <returns></returns>
    private static Expression BuildContains(MemberExpression member, List<long> ids)
    {
        var type = member.Type;
        var underlying = Nullable.GetUnderlyingType(type);

        if (type == typeof(string))
        {
            // A string column is matched against each id's invariant decimal text, so a null
            // value never matches and the condition stays translatable to SQL IN (...).
            var texts = ids.Select(id => id.ToString(CultureInfo.InvariantCulture)).ToList();
            return Contains(Expression.Constant(texts), member);
        }

        if (underlying != null && _integerTypes.Contains(underlying))
        {
            // The list holds no null, so a null value never matches.
            var nullableIds = ids.Select(id => (long?)id).ToList();
            Expression value = type == typeof(long?) ? member : Expression.Convert(member, typeof(long?));
            return Contains(Expression.Constant(nullableIds), value);
        }

        if (_integerTypes.Contains(type))
        {
            Expression value = type == typeof(long) ? member : Expression.Convert(member, typeof(long));
            return Contains(Expression.Constant(ids), value);
        }

        throw new NotSupportedException($"属性 {member.Member.DeclaringType?.Name}.{member.Member.Name} 的类型 {type.Name} 不能按 Id 过滤");
    }

    /// <summary>
    /// 构建 list.Contains(value) 调用
    /// </summary>
    private static MethodCallExpression Contains(ConstantExpression list, Expression value)
    {
        var method = list.Type.GetMethod(nameof(List<object>.Contains), [value.Type]);
        return Expression.Call(list, method, value);
    }
}
