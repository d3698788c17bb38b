using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Rendanix;

/// <summary>
/// 通用扩展方法
/// </summary>
public static class CommonExtensions
{
    /// <summary>
    /// 集合不为 null 且至少有一个元素（字符串即非空串）
    /// </summary>
    /// <param name="source">集合</param>
    /// <typeparam name="T">元素类型</typeparam>
    /// <returns></returns>
    public static bool HasVal<T>(this IEnumerable<T> source)
    {
        return source != null && source.Any();
    }

    /// <summary>
    /// 集合为 null 或没有元素
    /// </summary>
    /// <param name="source">集合</param>
    /// <typeparam name="T">元素类型</typeparam>
    /// <returns></returns>
    public static bool IsEmpty<T>(this IEnumerable<T> source)
    {
        return !source.HasVal();
    }

    /// <summary>
    /// 类型是否实现或继承了 <typeparamref name="T"/>
    /// </summary>
    /// <param name="type">类型</param>
    /// <typeparam name="T">接口或基类</typeparam>
    /// <returns></returns>
    public static bool Implemented<T>(this Type type)
    {
        return type != null && typeof(T).IsAssignableFrom(type);
    }

    /// <summary>
    /// 获取类型的空值：字符串为 ""，值类型（含可空类型的基础类型）为默认值，其余为 null
    /// </summary>
    /// <param name="type">类型</param>
    /// <returns></returns>
    public static object GetEmpty(this Type type)
    {
        if (type == null) return null;
        if (type == typeof(string)) return string.Empty;

        var valueType = Nullable.GetUnderlyingType(type) ?? type;
        return valueType.IsValueType ? Activator.CreateInstance(valueType) : null;
    }

    /// <summary>
    /// 成员上是否定义了 <typeparamref name="T"/> 特性
    /// </summary>
    /// <param name="member">成员</param>
    /// <param name="inherit">是否查找继承链</param>
    /// <typeparam name="T">特性类型</typeparam>
    /// <returns></returns>
    public static bool IsDefined<T>(this MemberInfo member, bool inherit) where T : Attribute
    {
        // Attribute.IsDefined also honours inherit for properties and events, unlike
        // MemberInfo.IsDefined.
        return Attribute.IsDefined(member, typeof(T), inherit);
    }

    /// <summary>
    /// 类型本身、基类或实现的接口是否为 <paramref name="generic"/>，或是该泛型定义的构造类型
    /// </summary>
    /// <param name="type">类型</param>
    /// <param name="generic">类型或泛型定义，如 typeof(IList&lt;&gt;)</param>
    /// <returns></returns>
    public static bool HasImplementedRawGeneric(this Type type, Type generic)
    {
        ArgumentNullException.ThrowIfNull(generic);
        if (type == null) return false;

        static bool Matches(Type candidate, Type generic) =>
            candidate == generic || (candidate.IsGenericType && candidate.GetGenericTypeDefinition() == generic);

        if (type.GetInterfaces().Any(i => Matches(i, generic))) return true;

        for (var current = type; current != null; current = current.BaseType)
        {
            if (Matches(current, generic)) return true;
        }

        return false;
    }

    /// <summary>
    /// 在服务注册阶段从服务集合解析服务
    /// </summary>
    /// <param name="services">服务集合</param>
    /// <typeparam name="T">服务类型</typeparam>
    /// <returns>未注册时返回 null</returns>
    public static T GetService<T>(this IServiceCollection services)
    {
        // The provider is built only to resolve this one service. It is not disposed, because
        // disposing it would also dispose the singleton handed back to the caller.
        return services.BuildServiceProvider().GetService<T>();
    }
}
