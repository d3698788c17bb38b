/*
 * Entity classes that map the tests to their tables, whose attributes turn on the data-layer
 * features under test. TestItem carries the tenant, owner, organisation, audit, IsDeleted and
 * retrieval-code columns that inserts and updates fill. TestNote is narrowed by HiddenNoteFilter,
 * and SealedItem stores an integrity digest. The remaining classes cover a cascading foreign key,
 * a table on the tenant connection, a system table and an ignored table.
 */
using Rendanix.DataAccess.SqlSugar.Integrity;

#nullable enable
namespace Rendanix.DataAccess.SqlSugar.Tests;

[SugarTable("test_item")]
public class TestItem : EntityBase, IFakeDeleteUser, ITenantId, ICreateOrgId
{
    /// <summary>
    /// An item inserted without a Name is read back as an empty string.
    /// </summary>
    [SugarColumn(Length = 64)] public string Name { get; set; } = null!;
    [SugarColumn] public int Score { get; set; }
    [SugarColumn] public string? Remark { get; set; }
    /// <summary>
    /// Derived from Name on write; the tests expect "Hello World" to be stored as "hello world".
    /// </summary>
    [SugarColumn(Length = 64), Retrieval(nameof(Name))] public string? RetrievalCode { get; set; }
    [SugarColumn] public long? TenantId { get; set; }
    [SugarColumn, OwnerOrganization] public long? CreateOrgId { get; set; }
    [SugarColumn(Length = 64)] public string? CreateOrgName { get; set; }
    [SugarColumn, OwnerUser] public long? CreateBy { get; set; }
    [SugarColumn(Length = 64)] public string? CreateUserName { get; set; }
    [SugarColumn] public DateTime CreateTime { get; set; }
    [SugarColumn] public DateTime? ModifyTime { get; set; }
    [SugarColumn] public long? ModifyBy { get; set; }
    [SugarColumn] public bool IsDeleted { get; set; }
}

/// <summary>Hidden by <see cref="HiddenNoteFilter"/> when its text starts with "hidden".</summary>
[SugarTable("test_note")]
public class TestNote : EntityBase
{
    [SugarColumn(Length = 64)] public string Text { get; set; } = "";
    [SugarColumn] public int Rank { get; set; }
}

public class HiddenNoteFilter : Filters.IEntityFilter
{
    public IEnumerable<TableFilterItem<object>> AddEntityFilter() => new List<TableFilterItem<object>>
    {
        new(typeof(TestNote), (System.Linq.Expressions.Expression<Func<TestNote, bool>>)(n => !n.Text.StartsWith("hidden")))
    };
}

[SugarTable("test_sealed")]
public class SealedItem : DataIntegrity
{
    [SugarColumn(IsPrimaryKey = true)] public long Id { get; set; }
    [SugarColumn(Length = 64)] public string Name { get; set; } = "";
    /// <summary>
    /// Holds the stored digest, which is itself left out of the string the digest is computed from.
    /// </summary>
    [OrderIgnore, SugarColumn(Length = 512, IsNullable = true)] public override string? IntegrityValue { get; set; }
}

[SugarTable("test_parent")]
public class TestParent
{
    [SugarColumn(IsPrimaryKey = true)] public long Id { get; set; }
}

[SugarTable("test_child")]
public class TestChild
{
    [SugarColumn(IsPrimaryKey = true)] public long Id { get; set; }
    /// <summary>
    /// Stored in the parent_id column; it references test_parent with a cascading delete rule.
    /// </summary>
    [SugarColumn(ColumnName = "parent_id"), ForeignKey("test_parent", Delete = ForeignKeyRule.Cascade)] public long ParentId { get; set; }
}

/// <summary>A table of the tenant connection.</summary>
[SugarTable("tenant_only"), Tenant("tenant_db")]
public class TenantOnly
{
    [SugarColumn(IsPrimaryKey = true)] public long Id { get; set; }
}

[SugarTable("sys_setting"), SysTable]
public class SysSetting
{
    [SugarColumn(IsPrimaryKey = true)] public long Id { get; set; }
}

[SugarTable("ignored_table"), IgnoreTable]
public class IgnoredTable
{
    [SugarColumn(IsPrimaryKey = true)] public long Id { get; set; }
}
