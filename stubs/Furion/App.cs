// Stand-in for the Furion framework (not served here): only the members this library calls.
using System.Diagnostics;
using System.Reflection;
using System.Security.Claims;
using System.Text.Json;
using Furion.ConfigurableOptions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Furion
{
    /// <summary>Application-wide access to configuration, services and the application's own types.</summary>
    public static class App
    {
        private static readonly object FallbackLock = new();
        private static IServiceCollection _recordedServices;
        private static IServiceProvider _fallbackProvider;
        private static IServiceCollection _fallbackBuiltFrom;
        private static int _fallbackBuiltCount = -1;

        /// <summary>The application configuration; set by the host.</summary>
        public static IConfiguration Configuration { get; set; }

        /// <summary>The root service provider; set by the host once it is built.</summary>
        public static IServiceProvider RootServices { get; set; }

        /// <summary>The current request's HttpContext, or null outside a request.</summary>
        public static HttpContext HttpContext =>
            (RootServices ?? FallbackProvider)?.GetService<IHttpContextAccessor>()?.HttpContext;

        /// <summary>The current request's user, or null outside a request.</summary>
        public static ClaimsPrincipal User => HttpContext?.User;

        /// <summary>Resolves a service; null when it is not registered or no provider exists.</summary>
        public static T GetService<T>()
        {
            var provider = CurrentProvider;
            return provider == null ? default : (T)provider.GetService(typeof(T));
        }

        /// <summary>Resolves a service; throws when it is not registered or no provider exists.</summary>
        public static T GetRequiredService<T>()
        {
            var provider = CurrentProvider
                ?? throw new InvalidOperationException($"No service provider is available to resolve {typeof(T)}.");
            return (T)provider.GetRequiredService(typeof(T));
        }

        /// <summary>
        /// Binds the configuration section at <paramref name="path"/> to <typeparamref name="T"/>;
        /// default when missing. With <paramref name="loadPostConfigure"/>, runs the options' PostConfigure.
        /// </summary>
        public static T GetConfig<T>(string path, bool loadPostConfigure = false)
        {
            if (Configuration == null || string.IsNullOrEmpty(path)) return default;
            var section = Configuration.GetSection(path);
            if (!section.Exists()) return default;

            var value = section.Get<T>();
            if (loadPostConfigure && value is IConfigurableOptions<T> configurable)
                configurable.PostConfigure(value, section);
            return value;
        }

        /// <summary>
        /// The types of the application's own assemblies (not .NET's, not packages', not dynamic,
        /// not this stand-in's). Looked up anew on each access.
        /// </summary>
        public static IEnumerable<Type> EffectiveTypes =>
            EffectiveAssemblies().SelectMany(GetTypesSafely).ToList();

        /// <summary>Only traces the message (there is no MiniProfiler here).</summary>
        public static void PrintToMiniProfiler(string category, string state, string message = null)
        {
            Trace.WriteLine($"[{category}] [{state}] {message}");
        }

        /// <summary>Request services, else the root provider, else the fallback provider.</summary>
        internal static IServiceProvider CurrentProvider
        {
            get
            {
                var requestServices = HttpContext?.RequestServices;
                return requestServices ?? RootServices ?? FallbackProvider;
            }
        }

        /// <summary>Records the collection AddInject was called on, for use before the host builds its root provider.</summary>
        internal static void RecordServices(IServiceCollection services)
        {
            lock (FallbackLock) _recordedServices = services;
        }

        /// <summary>A provider built from the recorded collection; rebuilt when the collection changed.</summary>
        internal static IServiceProvider FallbackProvider
        {
            get
            {
                lock (FallbackLock)
                {
                    var services = _recordedServices;
                    if (services == null) return null;
                    if (_fallbackProvider == null || !ReferenceEquals(_fallbackBuiltFrom, services)
                        || _fallbackBuiltCount != services.Count)
                    {
                        _fallbackProvider = services.BuildServiceProvider();
                        _fallbackBuiltFrom = services;
                        _fallbackBuiltCount = services.Count;
                    }
                    return _fallbackProvider;
                }
            }
        }

        private static IEnumerable<Assembly> EffectiveAssemblies()
        {
            var own = typeof(App).Assembly;
            var projectNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var packageNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            ReadDepsFiles(projectNames, packageNames);

            var result = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);
            void Add(Assembly assembly)
            {
                if (assembly == null || assembly == own || assembly.IsDynamic) return;
                var name = assembly.GetName().Name;
                if (name == null || packageNames.Contains(name) || IsFrameworkOrTooling(name)) return;
                result.TryAdd(name, assembly);
            }

            Add(Assembly.GetEntryAssembly());
            foreach (var name in projectNames)
            {
                try { Add(Assembly.Load(new AssemblyName(name))); }
                catch (Exception) { /* a project library whose assembly has another name, or is not there */ }
            }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) Add(assembly);
            return result.Values;
        }

        private static bool IsFrameworkOrTooling(string name) =>
            name.StartsWith("System", StringComparison.OrdinalIgnoreCase)
            || name.StartsWith("Microsoft", StringComparison.OrdinalIgnoreCase)
            || name.StartsWith("xunit", StringComparison.OrdinalIgnoreCase)
            || name.StartsWith("testhost", StringComparison.OrdinalIgnoreCase)
            || name.Equals("netstandard", StringComparison.OrdinalIgnoreCase)
            || name.Equals("mscorlib", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Reads the app's *.deps.json files: "project" libraries are the app's own, and the
        /// names and runtime assemblies of "package" libraries are packages.
        /// </summary>
        private static void ReadDepsFiles(HashSet<string> projectNames, HashSet<string> packageNames)
        {
            var files = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (AppContext.GetData("APP_CONTEXT_DEPS_FILES") is string listed)
                foreach (var file in listed.Split(';', StringSplitOptions.RemoveEmptyEntries)) files.Add(file);
            var entry = Assembly.GetEntryAssembly();
            if (entry != null && !string.IsNullOrEmpty(entry.Location))
                files.Add(Path.ChangeExtension(entry.Location, ".deps.json"));
            try
            {
                foreach (var file in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.deps.json")) files.Add(file);
            }
            catch (Exception) { /* base directory not readable */ }

            foreach (var file in files)
            {
                try
                {
                    if (!File.Exists(file)) continue;
                    using var doc = JsonDocument.Parse(File.ReadAllText(file));
                    var packageKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    if (doc.RootElement.TryGetProperty("libraries", out var libraries))
                    {
                        foreach (var library in libraries.EnumerateObject())
                        {
                            var type = library.Value.TryGetProperty("type", out var t) ? t.GetString() : null;
                            var name = library.Name.Split('/')[0];
                            if (type == "project") projectNames.Add(name);
                            else if (type == "package") { packageNames.Add(name); packageKeys.Add(library.Name); }
                        }
                    }
                    if (doc.RootElement.TryGetProperty("targets", out var targets))
                    {
                        foreach (var target in targets.EnumerateObject())
                        foreach (var library in target.Value.EnumerateObject())
                        {
                            if (!packageKeys.Contains(library.Name)) continue;
                            if (!library.Value.TryGetProperty("runtime", out var runtime)) continue;
                            foreach (var asset in runtime.EnumerateObject())
                                packageNames.Add(Path.GetFileNameWithoutExtension(asset.Name));
                        }
                    }
                }
                catch (Exception) { /* unreadable deps file: the name filters still apply */ }
            }
            projectNames.ExceptWith(packageNames);
        }

        private static IEnumerable<Type> GetTypesSafely(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
            catch (Exception) { return Array.Empty<Type>(); }
        }
    }

    /// <summary>Runs code in a service scope created from the root provider.</summary>
    public static class Scoped
    {
        /// <summary>Creates a scope, runs <paramref name="handler"/> with it, then disposes the scope.</summary>
        public static void Create(Action<IServiceScopeFactory, IServiceScope> handler)
        {
            ArgumentNullException.ThrowIfNull(handler);
            var provider = App.RootServices ?? App.FallbackProvider
                ?? throw new InvalidOperationException("No root service provider is available.");
            var factory = provider.GetRequiredService<IServiceScopeFactory>();
            using var scope = factory.CreateScope();
            handler(factory, scope);
        }
    }
}
