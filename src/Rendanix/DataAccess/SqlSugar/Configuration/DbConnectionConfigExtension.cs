/*
 * Fills a SqlSugar connection config in place: entity and column hooks rename to underscore style
 * and mark nullable columns, a cache service is attached, and fixed MoreSettings flags are forced.
 * The hooks read config.DbSettings whenever SqlSugar calls them, not when this method runs. The
 * cache comes from the given services, or from App when none are passed.
 */
using System.Reflection;
using Furion;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;

namespace Rendanix.DataAccess.SqlSugar.Configuration;

/// <summary>
/// 数据库配置拓展
/// </summary>
public static class DbConnectionConfigExtension
{
	/// <summary>
	/// 默认配置设置
	/// </summary>
	/// <param name="config">数据库连接配置</param>
	/// <param name="services"></param>
	public static void SetDbConfig(this DbConnectionConfig config, IServiceCollection services = null)
	{
		ConfigureExternalServices c = new()
		{
			// 配置实体服务
			EntityNameService = (type, entity) =>
			{
				entity.IsDisabledDelete = true;

				// 如果不支持表特性
				if (!type.IsDefined(typeof(SugarTable), true))
				{
					// Types without SugarTable keep their default table name, even with underline
					// naming on.
					return;
				}

				// 处理下划线命名转换
				if (config.DbSettings.EnableUnderLine && !entity.DbTableName.Contains('_'))
				{
					// A name that already has an underscore is left alone, so "Sys_User" stays
					// unchanged while "SysUser" is converted.
					entity.DbTableName = UtilMethods.ToUnderLine(entity.DbTableName);
				}
			},

			// 配置实体属性服务
			EntityService = (propertyType, column) =>
			{
				// 如果不支持列特性
				if (!propertyType.IsDefined(typeof(SugarColumn), true))
				{
					return;
				}

				// 获取属性列类型
				var nullabilityInfo = new NullabilityInfoContext().Create(propertyType);
				// This reads nullable reference annotations, so a string? property becomes a
				// nullable column. It only ever sets true, never false.
				if (nullabilityInfo.WriteState is NullabilityState.Nullable)
				{
					column.IsNullable = true;
				}

				// 处理下划线命名转换
				if (config.DbSettings.EnableUnderLine && !column.IsIgnore && !column.DbColumnName.Contains('_'))
				{
					// Ignored columns are skipped.
					column.DbColumnName = UtilMethods.ToUnderLine(column.DbColumnName);
				}
			},

			// 注册缓存解析
			DataInfoCacheService = services != null ? services.GetService<ICacheService>() : App.GetService<ICacheService>()
		};

		config.ConfigureExternalServices = c;

		// 通过特性初始化主键和自增列
		config.InitKeyType = InitKeyType.Attribute;

		// 禁止自动释放
		config.IsAutoCloseConnection = false;

		// 初始化配置更多设置
		if (config.MoreSettings == null)
		{
			config.MoreSettings = new()
			{
				// 启用自动清除缓存
				IsAutoRemoveDataCache = true,

				// 删除时启用查询过滤器
				IsAutoDeleteQueryFilter = true,

				// 更新时启用查询过滤器
				IsAutoUpdateQueryFilter = true,

				// SqlServer模式下，支持code-first和nvarchar
				SqlServerCodeFirstNvarchar = true
			};
		}
		else
		{
			// An existing MoreSettings keeps its other values; only these four flags are
			// overwritten.
			config.MoreSettings.IsAutoRemoveDataCache = true;
			config.MoreSettings.IsAutoDeleteQueryFilter = true;
			config.MoreSettings.IsAutoUpdateQueryFilter = true;
			config.MoreSettings.SqlServerCodeFirstNvarchar = true;
		}

		// 解决人大金仓数据库使用模式不一样问题
		if (config.DbType == DbType.Kdbndp && config.MoreSettings.DatabaseModel is null)
		{
			// This only applies when the caller has not already chosen a DatabaseModel.
			config.MoreSettings.DatabaseModel = DbType.Oracle;
		}
		if (config.DbType == DbType.Oracle)
		{
			config.MoreSettings.MaxParameterNameLength = 30;
		}
	}
}
