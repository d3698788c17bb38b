// Stand-in for SqlSugar (SqlSugarCore, not served here): the clients. A SqlSugarClient holds the
// connection configs and one provider per config; a scope provider owns a client of its own.
using System.Data;

namespace SqlSugar;

public interface ISqlSugarClient : IDisposable
{
    IAdo Ado { get; }
    AopProvider Aop { get; }
    QueryFilterProvider QueryFilter { get; }
    ConnectionConfig CurrentConnectionConfig { get; }
    EntityMaintenance EntityMaintenance { get; }
    CodeFirstProvider CodeFirst { get; }
    IDbMaintenance DbMaintenance { get; }
    ISqlSugarClient CopyNew();
    ITenant AsTenant();
    ISugarQueryable<T> Queryable<T>();
    IInsertable<T> Insertable<T>(T entity) where T : class, new();
    IInsertable<T> Insertable<T>(List<T> entities) where T : class, new();
    IInsertable<T> Insertable<T>(T[] entities) where T : class, new();
    IUpdateable<T> Updateable<T>() where T : class, new();
    IUpdateable<T> Updateable<T>(T entity) where T : class, new();
    IUpdateable<T> Updateable<T>(List<T> entities) where T : class, new();
    IUpdateable<T> Updateable<T>(T[] entities) where T : class, new();
    IDeleteable<T> Deleteable<T>() where T : class, new();
    IDeleteable<T> Deleteable<T>(List<T> entities) where T : class, new();
    DynamicBuilder DynamicBuilder();
    IFastest<T> Fastest<T>() where T : class, new();
}

public interface ITenant
{
    SqlSugarScopeProvider GetConnectionScope(object configId);
    bool IsAnyConnection(object configId);
    void AddConnection(ConnectionConfig connection);
    void BeginTran();
    void BeginTran(IsolationLevel isolationLevel);
    Task BeginTranAsync();
    Task BeginTranAsync(IsolationLevel isolationLevel);
    void CommitTran();
    Task CommitTranAsync();
    void RollbackTran();
    Task RollbackTranAsync();
}

/// <summary>One connection config: its command layer, AOP, filters and builders.</summary>
public class SqlSugarProvider : ISqlSugarClient
{
    private readonly AdoProvider _ado;

    internal SqlSugarProvider(ConnectionConfig config, SqlSugarClient root)
    {
        CurrentConnectionConfig = config;
        Root = root;
        _ado = new AdoProvider(this);
        EntityMaintenance = new EntityMaintenance(config);
        CodeFirst = new CodeFirstProvider(this);
        DbMaintenance = new DbMaintenanceProvider(this);
    }

    public SqlSugarClient Root { get; }
    public IAdo Ado => _ado;
    internal AdoProvider AdoProvider => _ado;
    public AopProvider Aop { get; internal set; } = new();
    public QueryFilterProvider QueryFilter { get; internal set; } = new();
    public ConnectionConfig CurrentConnectionConfig { get; }
    public EntityMaintenance EntityMaintenance { get; }
    public CodeFirstProvider CodeFirst { get; }
    public IDbMaintenance DbMaintenance { get; }

    /// <summary>A new client on the same config with the same AOP, on a connection of its own.</summary>
    public ISqlSugarClient CopyNew()
    {
        var copy = new SqlSugarClient(CurrentConnectionConfig);
        var provider = copy.GetConnection(CurrentConnectionConfig.ConfigId);
        provider.Aop = Aop.Clone();
        provider.QueryFilter = QueryFilter.Clone();
        provider.Ado.CommandTimeOut = Ado.CommandTimeOut;
        return copy;
    }

    public ITenant AsTenant() => Root;
    public ISugarQueryable<T> Queryable<T>() => new SugarQueryable<T>(this);
    public IInsertable<T> Insertable<T>(T entity) where T : class, new() => new InsertableProvider<T>(this, new List<T> { entity });
    public IInsertable<T> Insertable<T>(List<T> entities) where T : class, new() => new InsertableProvider<T>(this, entities);
    public IInsertable<T> Insertable<T>(T[] entities) where T : class, new() => new InsertableProvider<T>(this, entities.ToList());
    public IUpdateable<T> Updateable<T>() where T : class, new() => new UpdateableProvider<T>(this, null);
    public IUpdateable<T> Updateable<T>(T entity) where T : class, new() => new UpdateableProvider<T>(this, new List<T> { entity });
    public IUpdateable<T> Updateable<T>(List<T> entities) where T : class, new() => new UpdateableProvider<T>(this, entities);
    public IUpdateable<T> Updateable<T>(T[] entities) where T : class, new() => new UpdateableProvider<T>(this, entities.ToList());
    public IDeleteable<T> Deleteable<T>() where T : class, new() => new DeleteableProvider<T>(this, null);
    public IDeleteable<T> Deleteable<T>(List<T> entities) where T : class, new() => new DeleteableProvider<T>(this, entities);
    public DynamicBuilder DynamicBuilder() => new();
    public IFastest<T> Fastest<T>() where T : class, new() => new FastestProvider<T>(this);

    public void Dispose() => _ado.Dispose();
}

/// <summary>A client over one or more connection configs; it is also the tenant (transaction) API.</summary>
public class SqlSugarClient : DelegatingClient, ITenant
{
    private readonly List<ConnectionConfig> _configs;
    private readonly Action<SqlSugarClient> _configure;
    private readonly Dictionary<string, SqlSugarProvider> _providers = new();
    private bool _tranOpen;
    private IsolationLevel? _isolationLevel;

    public SqlSugarClient(ConnectionConfig config, Action<SqlSugarClient> configure = null)
        : this(new List<ConnectionConfig> { config }, configure) { }

    public SqlSugarClient(List<ConnectionConfig> configs, Action<SqlSugarClient> configure = null)
    {
        _configs = configs;
        _configure = configure;
        configure?.Invoke(this);
    }

    private SqlSugarProvider Current => GetConnection(_configs[0].ConfigId);

    /// <summary>This client's own provider for a config id, or null when it has no such config.</summary>
    public SqlSugarProvider GetConnection(object configId)
    {
        var id = configId?.ToString();
        lock (_providers)
        {
            if (_providers.TryGetValue(id ?? "", out var provider)) return provider;
            var config = _configs.FirstOrDefault(c => c.ConfigId?.ToString() == id);
            if (config == null) return null;
            provider = new SqlSugarProvider(config, this);
            _providers[id ?? ""] = provider;
            if (_tranOpen) Begin(provider);
            return provider;
        }
    }

    /// <summary>A scope that owns a new client on the same configs, configured anew.</summary>
    public SqlSugarScopeProvider GetConnectionScope(object configId)
    {
        var client = new SqlSugarClient(_configs, _configure);
        var provider = client.GetConnection(configId) ?? throw new SqlSugarException($"No connection config with id {configId}.", null, null);
        return new SqlSugarScopeProvider(provider);
    }

    public bool IsAnyConnection(object configId) => _configs.Any(c => c.ConfigId?.ToString() == configId?.ToString());

    public void AddConnection(ConnectionConfig connection)
    {
        if (!IsAnyConnection(connection.ConfigId)) _configs.Add(connection);
    }

    public void BeginTran() => BeginAll(null);
    public void BeginTran(IsolationLevel isolationLevel) => BeginAll(isolationLevel);
    /// <summary>
    /// The async transaction calls here run synchronously and return an already completed task,
    /// unlike SqlSugar, whose async transaction methods await the provider's async begin, commit
    /// and rollback calls.
    /// </summary>
    public Task BeginTranAsync() { BeginAll(null); return Task.CompletedTask; }
    public Task BeginTranAsync(IsolationLevel isolationLevel) { BeginAll(isolationLevel); return Task.CompletedTask; }

    private void BeginAll(IsolationLevel? level)
    {
        lock (_providers)
        {
            _tranOpen = true;
            _isolationLevel = level;
            foreach (var provider in _providers.Values) Begin(provider);
        }
    }

    private void Begin(SqlSugarProvider provider)
    {
        if (_isolationLevel.HasValue) provider.Ado.BeginTran(_isolationLevel.Value);
        else provider.Ado.BeginTran();
    }

    public void CommitTran() => EndAll(a => a.CommitTran());
    /// <summary>
    /// Commit and rollback also run synchronously before the completed task is returned, unlike
    /// SqlSugar, which awaits the provider's async calls.
    /// </summary>
    public Task CommitTranAsync() { CommitTran(); return Task.CompletedTask; }
    public void RollbackTran() => EndAll(a => a.RollbackTran());
    public Task RollbackTranAsync() { RollbackTran(); return Task.CompletedTask; }

    private void EndAll(Action<IAdo> end)
    {
        lock (_providers)
        {
            _tranOpen = false;
            foreach (var provider in _providers.Values) end(provider.Ado);
        }
    }

    protected override SqlSugarProvider Target => Current;
    public override ITenant AsTenant() => this;

    public override void Dispose()
    {
        lock (_providers)
        {
            foreach (var provider in _providers.Values) provider.Dispose();
            _providers.Clear();
            _tranOpen = false;
        }
    }
}

/// <summary>A connection scope: works through the provider of a client that it owns.</summary>
public class SqlSugarScopeProvider : DelegatingClient
{
    internal SqlSugarScopeProvider(SqlSugarProvider context) => ScopedContext = context;

    public SqlSugarProvider ScopedContext { get; }

    protected override SqlSugarProvider Target => ScopedContext;
    public override ITenant AsTenant() => ScopedContext.Root;
    public override void Dispose() => ScopedContext.Root.Dispose();
}

/// <summary>A client that works through one provider.</summary>
public abstract class DelegatingClient : ISqlSugarClient
{
    protected abstract SqlSugarProvider Target { get; }

    public IAdo Ado => Target.Ado;
    public AopProvider Aop => Target.Aop;
    public QueryFilterProvider QueryFilter => Target.QueryFilter;
    public ConnectionConfig CurrentConnectionConfig => Target.CurrentConnectionConfig;
    public EntityMaintenance EntityMaintenance => Target.EntityMaintenance;
    public CodeFirstProvider CodeFirst => Target.CodeFirst;
    public IDbMaintenance DbMaintenance => Target.DbMaintenance;
    public ISqlSugarClient CopyNew() => Target.CopyNew();
    public abstract ITenant AsTenant();
    public ISugarQueryable<T> Queryable<T>() => Target.Queryable<T>();
    public IInsertable<T> Insertable<T>(T entity) where T : class, new() => Target.Insertable(entity);
    public IInsertable<T> Insertable<T>(List<T> entities) where T : class, new() => Target.Insertable(entities);
    public IInsertable<T> Insertable<T>(T[] entities) where T : class, new() => Target.Insertable(entities);
    public IUpdateable<T> Updateable<T>() where T : class, new() => Target.Updateable<T>();
    public IUpdateable<T> Updateable<T>(T entity) where T : class, new() => Target.Updateable(entity);
    public IUpdateable<T> Updateable<T>(List<T> entities) where T : class, new() => Target.Updateable(entities);
    public IUpdateable<T> Updateable<T>(T[] entities) where T : class, new() => Target.Updateable(entities);
    public IDeleteable<T> Deleteable<T>() where T : class, new() => Target.Deleteable<T>();
    public IDeleteable<T> Deleteable<T>(List<T> entities) where T : class, new() => Target.Deleteable(entities);
    public DynamicBuilder DynamicBuilder() => Target.DynamicBuilder();
    public IFastest<T> Fastest<T>() where T : class, new() => Target.Fastest<T>();
    public abstract void Dispose();
}
