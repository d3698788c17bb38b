/*
 * Base entity that gives any derived entity a stored integrity value, a flag for whether integrity
 * holds, and an overridable check.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Rendanix.Model;
using SqlSugar;

namespace Rendanix.DataAccess.SqlSugar.Integrity;

/// <summary>
/// 数据完整性基类
/// </summary>
public class DataIntegrity : IDataEntity
{
    /// <summary>
    /// 数据完整性值
    /// </summary>
    [Display(Name = "数据完整性值"), DisplayName("数据完整性值"), SugarColumn(ColumnDescription = "数据完整性值", Length = 512, DefaultValue = "")]
    public virtual string IntegrityValue { get; set; }

    /// <summary>
    /// 是否保证了完整性
    /// </summary>
    [Display(Name = "是否保持完整性"), DisplayName("是否保持完整性"), SugarColumn(ColumnDescription = "是否保持完整性", DefaultValue = "0")]
    public virtual bool IsIntegrity { get; set; } = false;


    /// <summary>
    /// 检查数据是否合法
    /// </summary>
    /// <returns></returns>
    public virtual bool VerifyIntegrity()
    {
        // The base check returns false for every entity, so a type that does not override it never
        // passes.
        return false;
    }
}
