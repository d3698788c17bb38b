// Stand-in for SqlSugar (SqlSugarCore, not served here): the command layer on MariaDB/MySQL through
// MySqlConnector. Every command is wrapped by the AOP log and error events.
using System.Data;
using System.Diagnostics;
using MySqlConnector;

namespace SqlSugar;

public interface IAdo
{
    SqlSugarProvider Context { get; }
    int CommandTimeOut { get; set; }
    TimeSpan SqlExecutionTime { get; }
    StackTraceInfo SqlStackTrace { get; }
    bool IsDisableMasterSlaveSeparation { get; set; }
    CancellationToken CancellationToken { get; set; }
    IDbConnection Connection { get; set; }
    void BeginTran();
    void BeginTran(IsolationLevel isolationLevel);
    Task BeginTranAsync();
    Task BeginTranAsync(IsolationLevel isolationLevel);
    void CommitTran();
    Task CommitTranAsync();
    void RollbackTran();
    Task RollbackTranAsync();
    int ExecuteCommand(string sql, params SugarParameter[] parameters);
}

public class AdoProvider : IAdo
{
    private IDbConnection _connection;
    private MySqlTransaction _transaction;

    internal AdoProvider(SqlSugarProvider context) => Context = context;

    public SqlSugarProvider Context { get; }
    public int CommandTimeOut { get; set; } = 30;
    public TimeSpan SqlExecutionTime { get; private set; }
    public StackTraceInfo SqlStackTrace { get; private set; } = new();
    /// <summary>
    /// Stored but never consulted here: every command runs on the one master connection, and
    /// SlaveConnections stays empty, whereas SqlSugar sends reads to the connections listed in
    /// SlaveConnectionConfigs unless this flag is set.
    /// </summary>
    public bool IsDisableMasterSlaveSeparation { get; set; }
    public CancellationToken CancellationToken { get; set; }
    public List<IDbConnection> SlaveConnections { get; } = new();

    public IDbConnection Connection
    {
        get
        {
            if (_connection == null)
            {
                // Only MySql and MySqlConnector get a connection in this stub; any other DbType
                // throws NotSupportedException on first use, unlike SqlSugar, which opens a
                // connection for each database kind it supports.
                if (Context.CurrentConnectionConfig.DbType is not (DbType.MySql or DbType.MySqlConnector))
                    throw new NotSupportedException($"This stand-in only talks to MySQL/MariaDB, not {Context.CurrentConnectionConfig.DbType}.");
                _connection = new MySqlConnection(Context.CurrentConnectionConfig.ConnectionString);
            }
            return _connection;
        }
        set => _connection = value;
    }

    public void BeginTran() => Begin(null);
    public void BeginTran(IsolationLevel isolationLevel) => Begin(isolationLevel);
    public Task BeginTranAsync() { Begin(null); return Task.CompletedTask; }
    public Task BeginTranAsync(IsolationLevel isolationLevel) { Begin(isolationLevel); return Task.CompletedTask; }

    private void Begin(IsolationLevel? level)
    {
        if (_transaction != null) return;
        var conn = (MySqlConnection)Connection;
        if (conn.State != ConnectionState.Open) conn.Open();
        _transaction = level.HasValue ? conn.BeginTransaction(level.Value) : conn.BeginTransaction();
    }

    public void CommitTran() => End(t => t.Commit());
    public Task CommitTranAsync() { CommitTran(); return Task.CompletedTask; }
    public void RollbackTran() => End(t => t.Rollback());
    public Task RollbackTranAsync() { RollbackTran(); return Task.CompletedTask; }

    private void End(Action<MySqlTransaction> action)
    {
        if (_transaction == null) return;
        var transaction = _transaction;
        _transaction = null;
        try { action(transaction); }
        finally
        {
            transaction.Dispose();
            _connection?.Close();
        }
    }

    public int ExecuteCommand(string sql, params SugarParameter[] parameters) => Run(sql, parameters, c => c.ExecuteNonQuery());

    internal object ExecuteScalar(string sql, params SugarParameter[] parameters) => Run(sql, parameters, c => c.ExecuteScalar());

    /// <summary>Rows as column name to value, in the order the server gives them.</summary>
    internal List<Dictionary<string, object>> Query(string sql, params SugarParameter[] parameters) => Run(sql, parameters, c =>
    {
        var rows = new List<Dictionary<string, object>>();
        using var reader = c.ExecuteReader();
        while (reader.Read())
        {
            var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < reader.FieldCount; i++)
                row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            rows.Add(row);
        }
        return rows;
    });

    private T Run<T>(string sql, SugarParameter[] parameters, Func<MySqlCommand, T> execute)
    {
        parameters ??= Array.Empty<SugarParameter>();
        CancellationToken.ThrowIfCancellationRequested();
        var conn = (MySqlConnection)Connection;
        var opened = conn.State != ConnectionState.Open;
        var aop = Context.Aop;
        aop.OnLogExecuting?.Invoke(sql, parameters);
        var watch = Stopwatch.StartNew();
        T result;
        try
        {
            if (opened) conn.Open();
            using var command = conn.CreateCommand();
            command.CommandText = sql;
            command.Transaction = _transaction;
            command.CommandTimeout = CommandTimeOut;
            foreach (var p in parameters)
                command.Parameters.AddWithValue(p.ParameterName, p.Value is Enum e ? Convert.ToInt64(e) : p.Value ?? DBNull.Value);
            result = execute(command);
        }
        catch (Exception ex)
        {
            SqlExecutionTime = watch.Elapsed;
            var error = new SqlSugarException(ex.Message, sql, parameters, ex);
            aop.OnError?.Invoke(error);
            throw error;
        }
        finally
        {
            if (opened && _transaction == null) conn.Close();
        }
        SqlExecutionTime = watch.Elapsed;
        SqlStackTrace = Caller();
        aop.OnLogExecuted?.Invoke(sql, parameters);
        return result;
    }

    private static StackTraceInfo Caller()
    {
        var frame = new StackTrace(true).GetFrames()
            .FirstOrDefault(f => f.GetMethod()?.DeclaringType is { } t && t.Assembly != typeof(AdoProvider).Assembly);
        return new StackTraceInfo
        {
            FirstFileName = frame?.GetFileName(),
            FirstLine = frame?.GetFileLineNumber() ?? 0,
            FirstMethodName = frame?.GetMethod()?.Name
        };
    }

    internal void Dispose()
    {
        if (_transaction != null) RollbackTran();
        _connection?.Dispose();
        _connection = null;
    }
}
