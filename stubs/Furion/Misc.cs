// Stand-in for the Furion framework (not served here): only the members this library calls.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;

namespace Furion.FriendlyException
{
    /// <summary>An exception that wraps another one and keeps its message.</summary>
    public class AppFriendlyException : Exception
    {
        /// <summary>Wraps <paramref name="innerException"/> with the given message.</summary>
        public AppFriendlyException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>Builds friendly exceptions.</summary>
    public static class Oops
    {
        /// <summary>Wraps <paramref name="exception"/>: same message, the original as InnerException.</summary>
        public static AppFriendlyException Oh(Exception exception)
        {
            ArgumentNullException.ThrowIfNull(exception);
            return new AppFriendlyException(exception.Message, exception);
        }
    }
}

namespace Furion.ConfigurableOptions
{
    /// <summary>Options that adjust themselves after binding.</summary>
    public interface IConfigurableOptions<TOptions>
    {
        /// <summary>Called after <paramref name="options"/> were bound from <paramref name="configuration"/>.</summary>
        void PostConfigure(TOptions options, IConfiguration configuration);
    }
}

namespace Furion.JsonSerialization
{
    /// <summary>JSON helpers over System.Text.Json.</summary>
    public static class JSON
    {
        private static readonly JsonSerializerOptions Options = new()
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        /// <summary>Serializes <paramref name="value"/> to a JSON string ("null" for null).</summary>
        public static string Serialize(object value) => JsonSerializer.Serialize(value, Options);
    }
}

namespace Furion.Extensions
{
    /// <summary>Object conversion helpers.</summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Converts <paramref name="obj"/> to <typeparamref name="T"/>: null gives default; a T is
        /// returned as is; Nullable, enums and Guid are handled; otherwise Convert.ChangeType
        /// with the invariant culture.
        /// </summary>
        public static T ChangeType<T>(this object obj) => (T)ChangeType(obj, typeof(T));

        private static object ChangeType(object obj, Type type)
        {
            if (obj == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(obj)) return obj;

            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                if (obj is string blank && string.IsNullOrWhiteSpace(blank)) return null;
                return ChangeType(obj, underlying);
            }
            if (type.IsEnum)
            {
                return obj is string name
                    ? Enum.Parse(type, name.Trim(), ignoreCase: true)
                    : Enum.ToObject(type, Convert.ChangeType(obj, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
            }
            if (type == typeof(Guid) && obj is string text) return Guid.Parse(text);
            if (type == typeof(string)) return Convert.ToString(obj, CultureInfo.InvariantCulture);
            return Convert.ChangeType(obj, type, CultureInfo.InvariantCulture);
        }
    }
}

namespace Furion.DatabaseAccessor
{
    /// <summary>Marks an action to run inside a unit of work.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class UnitOfWorkAttribute : Attribute { }

    /// <summary>Hooks a unit of work runs around an action marked with <see cref="UnitOfWorkAttribute"/>.</summary>
    public interface IUnitOfWork
    {
        /// <summary>Before the action runs.</summary>
        void BeginTransaction(FilterContext context, UnitOfWorkAttribute unitOfWork);

        /// <summary>After the action succeeded.</summary>
        void CommitTransaction(FilterContext resultContext, UnitOfWorkAttribute unitOfWork);

        /// <summary>After the action failed.</summary>
        void RollbackTransaction(FilterContext resultContext, UnitOfWorkAttribute unitOfWork);

        /// <summary>At the end, whatever the outcome.</summary>
        void OnCompleted(FilterContext context, FilterContext resultContext);
    }
}
