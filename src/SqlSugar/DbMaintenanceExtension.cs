/*
 * Turns foreign-key descriptions into database-specific DDL and runs it through the connection's
 * Ado object. The entity-type overloads read ForeignKeyAttribute, SugarTable and SugarColumn
 * metadata by reflection into TableForeignKey items. The list overload passes each item to
 * AddForeignKey, which checks that both tables exist, fills in a default referenced column and
 * dispatches on the configured DbType. Each helper that builds SQL first tries to remove a
 * constraint of the same name, in that dialect's own way, then issues ALTER TABLE ... ADD
 * CONSTRAINT with optional ON UPDATE/ON DELETE clauses, all in one ExecuteCommand call. Several
 * database types map to helpers that return true without running anything, so true does not mean a
 * constraint was created.
 */
using Rendanix.Model;
using Newtonsoft.Json.Linq;
using SqlSugar;
using System.Reflection;
using System.Text;

namespace SqlSugar
{
    /// <summary>
    ///数据库维护管理功能拓展类
    /// </summary>
    public static class DbMaintenanceExtension
    {
        /// <summary>
        /// 添加表外键
        /// </summary>
        /// <param name="dbMaintenance"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        public static bool AddForeignKey(this IDbMaintenance dbMaintenance, TableForeignKey key)
        {
            // The table list is read once, but the Select is deferred, so the projection is
            // enumerated again by HasVal and by each Contains check below.
            var tableNames = dbMaintenance.GetTableInfoList(true).Select(it => it.Name);
            // Both the owning table and the referenced table must already exist, compared without
            // regard to case. For example, "Order" matches an existing "order". If either table is
            // missing, or the list is empty, the key is skipped and the method still returns true,
            // so the true result also covers skipped keys.
            if (!tableNames.HasVal() || !tableNames.Contains(key.TableName, StringComparer.OrdinalIgnoreCase) || !tableNames.Contains(key.ForeignTableName, StringComparer.OrdinalIgnoreCase))
            {
                return true;
            }
            // An empty or whitespace referenced column defaults to "Id". This writes to the
            // caller's TableForeignKey instance, so the change is still visible after the call.
            // For example, a key built from [ForeignKey] with no ColumnName leaves here pointing
            // at Id.
            if (string.IsNullOrWhiteSpace(key.ForeignColumnName))
            {
                key.ForeignColumnName = "Id";
            }
            // Dispatch is on the configured DbType only. Any DbType not listed falls to the
            // discard arm and returns true with no SQL run. Every arm returns true whenever it
            // completes without throwing.
            return dbMaintenance.Context.CurrentConnectionConfig.DbType switch
            {
                DbType.MySql or DbType.MySqlConnector => AddMySqlForeignKey(dbMaintenance.Context.Ado, key),
                DbType.SqlServer => AddSqlServerForeignKey(dbMaintenance.Context.Ado, key),
                DbType.Sqlite => AddSqliteForeignKey(dbMaintenance.Context.Ado, key),
                DbType.Oracle => AddOracleForeignKey(dbMaintenance.Context.Ado, key),
                DbType.PostgreSQL => AddPostgreSqlForeignKey(dbMaintenance.Context.Ado, key),
                DbType.Dm => AddDmForeignKey(dbMaintenance.Context.Ado, key),
                DbType.Kdbndp => AddKdbndpForeignKey(dbMaintenance.Context.Ado, key),
                DbType.Oscar => AddOscarForeignKey(dbMaintenance.Context.Ado, key),
                DbType.Access => AddAccessForeignKey(dbMaintenance.Context.Ado, key),
                DbType.OpenGauss => AddOpenGaussForeignKey(dbMaintenance.Context.Ado, key),
                DbType.QuestDB => AddQuestDBForeignKey(dbMaintenance.Context.Ado, key),
                DbType.HG => AddHGForeignKey(dbMaintenance.Context.Ado, key),
                DbType.ClickHouse => AddClickHouseForeignKey(dbMaintenance.Context.Ado, key),
                DbType.GBase => AddGBaseForeignKey(dbMaintenance.Context.Ado, key),
                DbType.Odbc => AddOdbcForeignKey(dbMaintenance.Context.Ado, key),
                DbType.OceanBaseForOracle => AddOceanBaseForOracleForeignKey(dbMaintenance.Context.Ado, key),
                DbType.TDengine => AddTDengineForeignKey(dbMaintenance.Context.Ado, key),
                DbType.GaussDB => AddGaussDBForeignKey(dbMaintenance.Context.Ado, key),
                DbType.OceanBase => AddOceanBaseForeignKey(dbMaintenance.Context.Ado, key),
                DbType.Tidb => AddTidbForeignKey(dbMaintenance.Context.Ado, key),
                DbType.Vastbase => AddVastbaseForeignKey(dbMaintenance.Context.Ado, key),
                DbType.PolarDB => AddPolarDBForeignKey(dbMaintenance.Context.Ado, key),
                DbType.Doris => AddDorisForeignKey(dbMaintenance.Context.Ado, key),
                DbType.Xugu => AddXuguForeignKey(dbMaintenance.Context.Ado, key),
                DbType.GoldenDB => AddGoldenDBForeignKey(dbMaintenance.Context.Ado, key),
                DbType.TDSQLForPGODBC => AddTDSQLForPGODBCForeignKey(dbMaintenance.Context.Ado, key),
                DbType.TDSQL => AddTDSQLForeignKey(dbMaintenance.Context.Ado, key),
                DbType.HANA => AddHanaForeignKey(dbMaintenance.Context.Ado, key),
                _ => true
            };
        }

        /// <summary>
        /// 添加多个表外键
        /// </summary>
        /// <param name="dbMaintenance"></param>
        /// <param name="items">外键信息实体</param>
        /// <returns></returns>
        public static bool AddForeignKeys(this IDbMaintenance dbMaintenance, IEnumerable<TableForeignKey> items)
        {
            // Starts true so that an empty or absent sequence yields true.
            bool flag = true;
            if (items.HasVal())
            {
                // The non-short-circuit &= means every key is still attempted after one returns
                // false. For results true, false, true, flag ends false.
                foreach (var key in items)
                {
                    flag &= dbMaintenance.AddForeignKey(key);
                }
            }
            return flag;
        }

        /// <summary>
        /// 添加指定实体类型的表外键
        /// </summary>
        /// <param name="dbMaintenance"></param>
        /// <param name="entityType">实体类型</param>
        /// <returns></returns>
        public static bool AddForeignKeys(this IDbMaintenance dbMaintenance, Type entityType)
        {
            IList<TableForeignKey> items = null;
            // The table name comes from SugarTable's TableName when it is set and not blank,
            // otherwise from the class name. For example, class User with [SugarTable("sys_user")]
            // gives "sys_user", and without the attribute gives "User". The false argument means a
            // SugarTable on a base class is not used.
            var sugarTableAttribute = entityType.GetCustomAttribute<SugarTable>(false);
            var tableName = sugarTableAttribute != null && !string.IsNullOrWhiteSpace(sugarTableAttribute.TableName) ? sugarTableAttribute.TableName : entityType.Name;
            // Only properties that carry ForeignKeyAttribute directly are considered, because
            // IsDefined is called with false. Each one yields one TableForeignKey, and its
            // referenced table and column are copied from the attribute.
            foreach (var property in entityType.GetProperties().Where(p => p.IsDefined<ForeignKeyAttribute>(false)))
            {
                var foreignKey = property.GetCustomAttribute<ForeignKeyAttribute>();
                // This guards the case where the attribute lookup returns null even though the
                // filter matched, so the property is skipped instead of throwing on the member
                // accesses below.
                if (foreignKey == null)
                {
                    continue;
                }
                var sugarColumnAttribute = property.GetCustomAttribute<SugarColumn>(false);
                // The column name follows the same rule as the table name: SugarColumn.ColumnName
                // if it is set and not blank, else the property name. For example, property DeptId
                // with no SugarColumn gives "DeptId".
                var columnName = sugarColumnAttribute != null && !string.IsNullOrWhiteSpace(sugarColumnAttribute.ColumnName) ? sugarColumnAttribute.ColumnName : property.Name;
                // The list is created lazily, so a type with no foreign-key properties leaves
                // items null and the method returns true without touching the database.
                items ??= [];
                // ForeignColumnName may be null or blank here. AddForeignKey later replaces it
                // with "Id". ConstraintName is not set in this initializer.
                items.Add(new()
                {
                    TableName = tableName,
                    ColumnName = columnName,
                    ForeignTableName = foreignKey.TableName,
                    ForeignColumnName = foreignKey.ColumnName,
                    UpdateRule = foreignKey.Update,
                    DeleteRule = foreignKey.Delete,
                    IsCheck = foreignKey.IsCheck,
                    IsReplication = foreignKey.IsReplication
                });
            }
            if (items.HasVal())
            {
                // Distinct relies on how TableForeignKey defines Equals and GetHashCode. The
                // copied list is then handed to the list overload, which runs each key in order.
                items = [.. items.Distinct()];
                return dbMaintenance.AddForeignKeys(items);
            }
            // Reached when the entity declares no usable foreign-key properties.
            return true;
        }

        /// <summary>
        /// 添加多个实体类型对应表的外键
        /// </summary>
        /// <param name="dbMaintenance"></param>
        /// <param name="entityTypes">实体类型组</param>
        /// <returns></returns>
        public static bool AddForeignKeys(this IDbMaintenance dbMaintenance, IEnumerable<Type> entityTypes)
        {
            // Each entity type is processed through the single-type overload, in the order the
            // sequence yields them. That reads its attributes and adds its keys, so a type's keys
            // are created only if both of its tables already exist.
            if (entityTypes.HasVal())
            {
                bool flag = true;
                foreach (var type in entityTypes)
                {
                    flag &= dbMaintenance.AddForeignKeys(type);
                }
            }
            return true;
        }

        /// <summary>
        /// 添加MySql表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddMySqlForeignKey(this IAdo ado, TableForeignKey key)
        {
            StringBuilder sb = new();
            // The existing-constraint lookup filters on constraint name, table name and the current
            // database. A constraint with the same name on another table, or in another database,
            // does not count.
            sb.AppendFormat("SET @fk_exists = (SELECT COUNT(1) FROM information_schema.KEY_COLUMN_USAGE WHERE CONSTRAINT_NAME = '{0}' AND TABLE_NAME = '{1}' AND TABLE_SCHEMA = DATABASE());", key.ConstraintName, key.TableName);
            sb.AppendLine();
            // The drop is guarded by the count, so the add below runs against a table that no
            // longer holds a constraint of that name. MySQL allows IF only inside stored programs,
            // so the guarded drop is a prepared statement, with a no-op when there is nothing to drop.
            sb.AppendFormat("SET @fk_drop = IF(@fk_exists > 0, 'ALTER TABLE `{0}` DROP FOREIGN KEY `{1}`', 'DO 0');", key.TableName, key.ConstraintName);
            sb.AppendLine();
            // Prepare, execute and deallocate run the statement chosen above, either the ALTER
            // TABLE ... DROP FOREIGN KEY or the no-op DO 0. Deallocating frees the fk_drop handle
            // so the next call can prepare it again.
            sb.AppendLine("PREPARE fk_drop FROM @fk_drop;");
            sb.AppendLine("EXECUTE fk_drop;");
            sb.AppendLine("DEALLOCATE PREPARE fk_drop;");
            sb.AppendLine();
            // The add is written without its own existence check, because the guarded drop above
            // has already cleared the name on this table in the current database.
            sb.AppendFormat("ALTER TABLE `{0}` ", key.TableName);
            sb.AppendFormat("ADD CONSTRAINT `{0}` FOREIGN KEY (`{1}`) REFERENCES `{2}` (`{3}`)", key.ConstraintName, key.ColumnName, key.ForeignTableName, key.ForeignColumnName);
            // ForeignKeyRule.None leaves out the ON UPDATE clause entirely, so the server's
            // default applies. Cascade, SetNull and SetDefault map to their SQL keywords, and any
            // other value falls to NO ACTION.
            if (key.UpdateRule != ForeignKeyRule.None)
            {
                // Each clause starts on its own line with a leading space. For example, UpdateRule
                // Cascade and DeleteRule SetNull add "\n ON UPDATE CASCADE\n ON DELETE SET NULL"
                // after the REFERENCES part.
                sb.AppendLine();
                switch (key.UpdateRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON UPDATE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON UPDATE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON UPDATE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON UPDATE NO ACTION");
                        break;
                }
            }
            // The delete rule follows the same mapping as the update rule. None omits the clause,
            // and unlisted values become NO ACTION.
            if (key.DeleteRule != ForeignKeyRule.None)
            {
                sb.AppendLine();
                switch (key.DeleteRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON DELETE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON DELETE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON DELETE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON DELETE NO ACTION");
                        break;
                }
            }
            // The final semicolon closes the ALTER TABLE. The whole script, including the
            // @fk_exists and @fk_drop session variables and the prepared statement, is sent as one
            // command text.
            sb.Append(";");
            // The result of ExecuteCommand is not inspected, so true is returned whenever the call
            // completes.
            ado.ExecuteCommand(sb.ToString());
            return true;
        }

        /// <summary>
        /// 添加SqlServer表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddSqlServerForeignKey(this IAdo ado, TableForeignKey key)
        {
            StringBuilder sb = new();
            // The name is looked up in sys.foreign_keys without a table filter. If a row is found,
            // the BEGIN/END block drops the constraint from TableName before the add runs.
            sb.AppendFormat("IF EXISTS (SELECT NULL FROM sys.foreign_keys WHERE name = '{0}')", key.ConstraintName);
            sb.AppendLine();
            sb.AppendLine("BEGIN");
            sb.AppendFormat("    ALTER TABLE [{0}] DROP CONSTRAINT [{1}];", key.TableName, key.ConstraintName);
            sb.AppendLine();
            sb.AppendLine("END");
            sb.AppendFormat("ALTER TABLE [{0}] ", key.TableName);
            // IsCheck selects WITH CHECK, which validates existing rows against the new key, or
            // WITH NOCHECK, which adds the key without checking existing rows. The option has to
            // come between the table name and ADD CONSTRAINT.
            if (key.IsCheck)
            {
                sb.Append("WITH CHECK ");
            }
            else
            {
                sb.Append("WITH NOCHECK ");
            }
            // Identifiers are wrapped in square brackets. For example, table Order, column UserId,
            // referenced table User and column Id give "ALTER TABLE [Order] WITH CHECK ADD
            // CONSTRAINT [name] FOREIGN KEY ([UserId]) REFERENCES [User] ([Id])".
            sb.AppendFormat("ADD CONSTRAINT [{0}] FOREIGN KEY ([{1}]) REFERENCES [{2}] ([{3}])", key.ConstraintName, key.ColumnName, key.ForeignTableName, key.ForeignColumnName);
            if (key.UpdateRule != ForeignKeyRule.None)
            {
                // Update and delete clauses are built as in the MySQL helper, each on its own
                // line. None omits the clause, and unlisted values become NO ACTION.
                sb.AppendLine();
                switch (key.UpdateRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON UPDATE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON UPDATE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON UPDATE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON UPDATE NO ACTION");
                        break;
                }
            }
            if (key.DeleteRule != ForeignKeyRule.None)
            {
                sb.AppendLine();
                switch (key.DeleteRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON DELETE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON DELETE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON DELETE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON DELETE NO ACTION");
                        break;
                }
            }
            // NOT FOR REPLICATION is added only when IsReplication is false. It is appended after
            // the ON UPDATE/ON DELETE clauses, on its own line.
            if (!key.IsReplication)
            {
                sb.AppendLine();
                sb.Append(" NOT FOR REPLICATION");
            }
            sb.Append(";");
            // The conditional drop and the add are sent together as one batch, and true is
            // returned once ExecuteCommand completes.
            ado.ExecuteCommand(sb.ToString());
            return true;
        }

        /// <summary>
        /// 添加Sqlite表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddSqliteForeignKey(this IAdo ado, TableForeignKey key)
        {
            //SQLite不提供对修改或删除外键的直接支持，因此该方法并不进行相关操作。
            //若必须进行相关操作，在修改或删除外键之前，请先创建一个名为 temp_table 的中间表，
            //并将原表中的数据移动到该中间表中。接着，删除原表，然后添加名为 new_table 的新表
            //（其中包含所需的外键），随后将数据从中间表移动回新表，
            //最后删除中间表。以此方式便能实现对外键的修改与删除操作。
            return true;
        }

        /// <summary>
        /// 添加Oracle表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddOracleForeignKey(this IAdo ado, TableForeignKey key)
        {
            StringBuilder sb = new();
            // The drop runs inside an anonymous PL/SQL block. The exception section catches every
            // error through WHEN OTHERS, and both branches of the inner IF do nothing, so the add
            // below runs whether or not the drop succeeded.
            sb.AppendFormat("BEGIN ");
            sb.AppendLine();
            // EXECUTE IMMEDIATE is used because DDL cannot appear as a static statement inside a
            // PL/SQL block. The names are placed unquoted inside the dynamic string.
            sb.AppendFormat("    EXECUTE IMMEDIATE 'ALTER TABLE {0} DROP CONSTRAINT {1}';", key.TableName, key.ConstraintName);
            sb.AppendLine();
            sb.AppendLine("EXCEPTION");
            sb.AppendLine("    WHEN OTHERS THEN");
            sb.AppendLine("        IF SQLCODE != -942 THEN NULL; END IF;");
            sb.AppendLine("END;");
            sb.AppendLine();
            // The add comes after the block's terminating END; and is a plain ALTER TABLE with
            // unquoted identifiers.
            sb.AppendFormat("ALTER TABLE {0} ", key.TableName);
            sb.AppendFormat("ADD CONSTRAINT {0} FOREIGN KEY ({1}) REFERENCES {2} ({3})", key.ConstraintName, key.ColumnName, key.ForeignTableName, key.ForeignColumnName);
            // The rule clauses use the shared mapping. None omits the clause, and unlisted values
            // become NO ACTION, each on its own line.
            if (key.UpdateRule != ForeignKeyRule.None)
            {
                sb.AppendLine();
                switch (key.UpdateRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON UPDATE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON UPDATE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON UPDATE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON UPDATE NO ACTION");
                        break;
                }
            }
            if (key.DeleteRule != ForeignKeyRule.None)
            {
                sb.AppendLine();
                switch (key.DeleteRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON DELETE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON DELETE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON DELETE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON DELETE NO ACTION");
                        break;
                }
            }
            sb.Append(";");
            // The block and the ALTER TABLE are sent as a single command text, and true is
            // returned after it completes.
            ado.ExecuteCommand(sb.ToString());
            return true;
        }

        /// <summary>
        /// 添加PostgreSQL表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddPostgreSqlForeignKey(this IAdo ado, TableForeignKey key)
        {
            StringBuilder sb = new();
            // The drop is wrapped in a DO $$ ... $$ anonymous block, because plain SQL has no IF,
            // and the block lets the existence test and the drop run together.
            sb.AppendFormat("DO $$ BEGIN ");
            sb.AppendLine();
            // The lookup in information_schema.table_constraints filters on both constraint name
            // and table name. A same-named constraint on another table therefore does not trigger
            // the drop.
            sb.AppendFormat("    IF EXISTS (SELECT 1 FROM information_schema.table_constraints WHERE constraint_name = '{0}' AND table_name = '{1}') THEN", key.ConstraintName, key.TableName);
            sb.AppendLine();
            sb.AppendFormat("        ALTER TABLE {0} DROP CONSTRAINT {1};", key.TableName, key.ConstraintName);
            sb.AppendLine();
            sb.AppendLine("    END IF;");
            sb.AppendLine("END $$;");
            sb.AppendLine();
            sb.AppendFormat("ALTER TABLE {0} ", key.TableName);
            sb.AppendFormat("ADD CONSTRAINT {0} FOREIGN KEY ({1}) REFERENCES {2} ({3})", key.ConstraintName, key.ColumnName, key.ForeignTableName, key.ForeignColumnName);
            // Unlike the MySQL and SQL Server helpers, no line break is added before the clauses,
            // so the result stays on one line. For example, Cascade update and SetNull delete give
            // "... REFERENCES b (Id) ON UPDATE CASCADE ON DELETE SET NULL;".
            if (key.UpdateRule != ForeignKeyRule.None)
            {
                switch (key.UpdateRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON UPDATE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON UPDATE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON UPDATE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON UPDATE NO ACTION");
                        break;
                }
            }
            if (key.DeleteRule != ForeignKeyRule.None)
            {
                switch (key.DeleteRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON DELETE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON DELETE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON DELETE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON DELETE NO ACTION");
                        break;
                }
            }
            sb.Append(";");
            // The DO block and the ALTER TABLE are sent together as one command, and true is
            // returned once ExecuteCommand completes.
            ado.ExecuteCommand(sb.ToString());
            return true;
        }

        /// <summary>
        /// 添加达梦表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddDmForeignKey(this IAdo ado, TableForeignKey key)
        {
            StringBuilder sb = new();
            sb.AppendFormat("BEGIN ");
            sb.AppendLine();
            // The drop is placed inside a BEGIN ... END block that declares a CONTINUE HANDLER for
            // SQLEXCEPTION with an empty body. The ADD CONSTRAINT then follows outside that block
            // as a separate statement.
            sb.AppendFormat("    DECLARE CONTINUE HANDLER FOR SQLEXCEPTION BEGIN END;");
            sb.AppendLine();
            sb.AppendFormat("    ALTER TABLE {0} DROP CONSTRAINT {1};", key.TableName, key.ConstraintName);
            sb.AppendLine();
            sb.AppendLine("END;");
            sb.AppendLine();
            // Identifiers are unquoted here. The rule clauses below are appended on the same line,
            // using the shared mapping with None omitted and unlisted values becoming NO ACTION.
            sb.AppendFormat("ALTER TABLE {0} ", key.TableName);
            sb.AppendFormat("ADD CONSTRAINT {0} FOREIGN KEY ({1}) REFERENCES {2} ({3})", key.ConstraintName, key.ColumnName, key.ForeignTableName, key.ForeignColumnName);
            if (key.UpdateRule != ForeignKeyRule.None)
            {
                switch (key.UpdateRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON UPDATE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON UPDATE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON UPDATE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON UPDATE NO ACTION");
                        break;
                }
            }
            if (key.DeleteRule != ForeignKeyRule.None)
            {
                switch (key.DeleteRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON DELETE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON DELETE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON DELETE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON DELETE NO ACTION");
                        break;
                }
            }
            sb.Append(";");
            // The block and the add are sent as one command text, and true is returned after it
            // completes.
            ado.ExecuteCommand(sb.ToString());
            return true;
        }

        /// <summary>
        /// 添加金仓表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddKdbndpForeignKey(this IAdo ado, TableForeignKey key)
        {
            // The script has the same shape as the Dm builder: a BEGIN ... END block with an empty
            // SQLEXCEPTION continue handler around the drop, then a separate ALTER TABLE ... ADD
            // CONSTRAINT.
            StringBuilder sb = new();
            sb.AppendFormat("BEGIN ");
            sb.AppendLine();
            sb.AppendFormat("    DECLARE CONTINUE HANDLER FOR SQLEXCEPTION BEGIN END;");
            sb.AppendLine();
            sb.AppendFormat("    ALTER TABLE {0} DROP CONSTRAINT {1};", key.TableName, key.ConstraintName);
            sb.AppendLine();
            sb.AppendLine("END;");
            sb.AppendLine();
            sb.AppendFormat("ALTER TABLE {0} ", key.TableName);
            sb.AppendFormat("ADD CONSTRAINT {0} FOREIGN KEY ({1}) REFERENCES {2} ({3})", key.ConstraintName, key.ColumnName, key.ForeignTableName, key.ForeignColumnName);
            // The clause mapping matches the other builders. None adds nothing, and unlisted rule
            // values produce NO ACTION. No line breaks are inserted before the clauses.
            if (key.UpdateRule != ForeignKeyRule.None)
            {
                switch (key.UpdateRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON UPDATE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON UPDATE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON UPDATE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON UPDATE NO ACTION");
                        break;
                }
            }
            if (key.DeleteRule != ForeignKeyRule.None)
            {
                switch (key.DeleteRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON DELETE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON DELETE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON DELETE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON DELETE NO ACTION");
                        break;
                }
            }
            sb.Append(";");
            // Sent as a single command, and the method returns true after ExecuteCommand
            // completes.
            ado.ExecuteCommand(sb.ToString());
            return true;
        }

        /// <summary>
        /// 添加神通表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddOscarForeignKey(this IAdo ado, TableForeignKey key)
        {
            StringBuilder sb = new();
            sb.AppendFormat("BEGIN ");
            sb.AppendLine();
            // The drop is wrapped the same way as in the Dm builder, inside a BEGIN ... END block
            // with an empty SQLEXCEPTION continue handler, before the add is issued.
            sb.AppendFormat("    DECLARE CONTINUE HANDLER FOR SQLEXCEPTION BEGIN END;");
            sb.AppendLine();
            sb.AppendFormat("    ALTER TABLE {0} DROP CONSTRAINT {1};", key.TableName, key.ConstraintName);
            sb.AppendLine();
            sb.AppendLine("END;");
            sb.AppendLine();
            sb.AppendFormat("ALTER TABLE {0} ", key.TableName);
            // As in the SQL Server builder, IsCheck picks WITH CHECK or WITH NOCHECK, written
            // between the table name and ADD CONSTRAINT.
            if (key.IsCheck)
            {
                sb.Append("WITH CHECK ");
            }
            else
            {
                sb.Append("WITH NOCHECK ");
            }
            sb.AppendFormat("ADD CONSTRAINT {0} FOREIGN KEY ({1}) REFERENCES {2} ({3})", key.ConstraintName, key.ColumnName, key.ForeignTableName, key.ForeignColumnName);
            if (key.UpdateRule != ForeignKeyRule.None)
            {
                switch (key.UpdateRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON UPDATE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON UPDATE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON UPDATE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON UPDATE NO ACTION");
                        break;
                }
            }
            if (key.DeleteRule != ForeignKeyRule.None)
            {
                switch (key.DeleteRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON DELETE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON DELETE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON DELETE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON DELETE NO ACTION");
                        break;
                }
            }
            // NOT FOR REPLICATION is added only when IsReplication is false. It goes on a new line
            // after the rule clauses, without the leading space the SQL Server builder uses.
            if (!key.IsReplication)
            {
                sb.AppendLine();
                sb.Append("NOT FOR REPLICATION");
            }
            sb.Append(";");
            // The whole script goes out in one ExecuteCommand call, and true is returned once it
            // completes.
            ado.ExecuteCommand(sb.ToString());
            return true;
        }

        /// <summary>
        /// 添加Access表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddAccessForeignKey(this IAdo ado, TableForeignKey key)
        {
            StringBuilder sb = new();
            // The drop here is unconditional, with no existence test or error handler around it,
            // and it comes first in the same command text as the add that follows.
            sb.AppendFormat("ALTER TABLE [{0}] DROP CONSTRAINT [{1}];", key.TableName, key.ConstraintName);
            sb.AppendLine();
            // Identifiers use square brackets. The rule clauses are appended on the same line,
            // with None omitted and unlisted values mapped to NO ACTION.
            sb.AppendFormat("ALTER TABLE [{0}] ", key.TableName);
            sb.AppendFormat("ADD CONSTRAINT [{0}] FOREIGN KEY ([{1}]) REFERENCES [{2}] ([{3}])", key.ConstraintName, key.ColumnName, key.ForeignTableName, key.ForeignColumnName);
            if (key.UpdateRule != ForeignKeyRule.None)
            {
                switch (key.UpdateRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON UPDATE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON UPDATE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON UPDATE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON UPDATE NO ACTION");
                        break;
                }
            }
            if (key.DeleteRule != ForeignKeyRule.None)
            {
                switch (key.DeleteRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON DELETE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON DELETE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON DELETE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON DELETE NO ACTION");
                        break;
                }
            }
            sb.Append(";");
            // Both statements are passed as one command string, and true is returned after
            // ExecuteCommand completes.
            ado.ExecuteCommand(sb.ToString());
            return true;
        }

        /// <summary>
        /// 添加OpenGauss表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddOpenGaussForeignKey(this IAdo ado, TableForeignKey key)
        {
            StringBuilder sb = new();
            // As in the PostgreSQL builder, a DO $$ anonymous block holds the existence test and
            // the conditional drop.
            sb.AppendFormat("DO $$ BEGIN ");
            sb.AppendLine();
            // This lookup filters on constraint name only, with no table filter, so a constraint
            // of that name anywhere visible in information_schema triggers the drop on TableName.
            sb.AppendFormat("    IF EXISTS (SELECT 1 FROM information_schema.table_constraints WHERE constraint_name = '{0}') THEN", key.ConstraintName);
            sb.AppendLine();
            sb.AppendFormat("        ALTER TABLE {0} DROP CONSTRAINT {1};", key.TableName, key.ConstraintName);
            sb.AppendLine();
            sb.AppendLine("    END IF; END $$;");
            sb.AppendLine();
            sb.AppendFormat("ALTER TABLE {0} ", key.TableName);
            // The format string ends with a space and every rule clause begins with one, so an
            // added clause is preceded by two spaces. Without clauses, a space remains before NOT
            // VALID or the semicolon.
            sb.AppendFormat("ADD CONSTRAINT {0} FOREIGN KEY ({1}) REFERENCES {2} ({3}) ", key.ConstraintName, key.ColumnName, key.ForeignTableName, key.ForeignColumnName);
            if (key.UpdateRule != ForeignKeyRule.None)
            {
                switch (key.UpdateRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON UPDATE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON UPDATE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON UPDATE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON UPDATE NO ACTION");
                        break;
                }
            }
            if (key.DeleteRule != ForeignKeyRule.None)
            {
                switch (key.DeleteRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON DELETE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON DELETE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON DELETE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON DELETE NO ACTION");
                        break;
                }
            }
            // When IsCheck is false, NOT VALID skips validation of existing rows. New rows are
            // still checked. It follows the ON UPDATE/ON DELETE clauses.
            if (!key.IsCheck)
            {
                sb.Append(" NOT VALID");
            }
            sb.Append(";");
            // The DO block and the add are sent as one command, and true is returned once the call
            // completes.
            ado.ExecuteCommand(sb.ToString());
            return true;
        }

        /// <summary>
        /// 添加QuestDB表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddQuestDBForeignKey(this IAdo ado, TableForeignKey key)
        {
            //QuestDB不支持外键
            return true;
        }

        /// <summary>
        /// 添加HG表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddHGForeignKey(this IAdo ado, TableForeignKey key)
        {
            // HGdb不支持外键
            return true;
        }

        /// <summary>
        /// 添加ClickHouse表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddClickHouseForeignKey(this IAdo ado, TableForeignKey key)
        {
            // ClickHouse不支持外键
            return true;
        }

        /// <summary>
        /// 添加GBase表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddGBaseForeignKey(this IAdo ado, TableForeignKey key)
        {
            // GBase不支持外键
            return true;
        }

        /// <summary>
        /// 添加Odbc表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddOdbcForeignKey(this IAdo ado, TableForeignKey key)
        {
            // Odbc不支持外键
            return true;
        }

        /// <summary>
        /// 添加OceanBaseForOracle表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddOceanBaseForOracleForeignKey(this IAdo ado, TableForeignKey key)
        {
            // OceanBaseForOracle 不支持外键
            return true;
        }

        /// <summary>
        /// 添加TDengine表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddTDengineForeignKey(this IAdo ado, TableForeignKey key)
        {
            // TDengine 不支持外键
            return true;
        }

        /// <summary>
        /// 添加GaussDB表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddGaussDBForeignKey(this IAdo ado, TableForeignKey key)
        {
            // GaussDB 不支持外键
            return true;
        }

        /// <summary>
        /// 添加OceanBase表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddOceanBaseForeignKey(this IAdo ado, TableForeignKey key)
        {
            // OceanBase 不支持外键
            return true;
        }

        /// <summary>
        /// 添加Tidb表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddTidbForeignKey(this IAdo ado, TableForeignKey key)
        {
            // Tidb 不支持外键
            return true;
        }

        /// <summary>
        /// 添加Vastbase表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddVastbaseForeignKey(this IAdo ado, TableForeignKey key)
        {
            // Vastbase 不支持外键
            return true;
        }


        /// <summary>
        /// 添加阿里云表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddPolarDBForeignKey(this IAdo ado, TableForeignKey key)
        {
            // PolarDB 不支持外键
            return true;
        }

        /// <summary>
        /// 添加Doris表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddDorisForeignKey(this IAdo ado, TableForeignKey key)
        {
            // Doris 不支持外键
            return true;
        }


        /// <summary>
        /// 添加Xugu表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddXuguForeignKey(this IAdo ado, TableForeignKey key)
        {
            // Xugu 不支持外键
            return true;
        }

        /// <summary>
        /// 添加GoldenDB表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddGoldenDBForeignKey(this IAdo ado, TableForeignKey key)
        {
            // GoldenDB 不支持外键
            return true;
        }

        /// <summary>
        /// 添加TDSQLForPGODBC表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddTDSQLForPGODBCForeignKey(this IAdo ado, TableForeignKey key)
        {
            StringBuilder sb = new();
            // The drop uses DROP CONSTRAINT IF EXISTS, so no separate existence query is needed.
            // Identifiers are double-quoted, which keeps their exact case.
            sb.AppendFormat("ALTER TABLE \"{0}\" ", key.TableName);
            sb.AppendFormat("DROP CONSTRAINT IF EXISTS \"{0}\";", key.ConstraintName);
            sb.AppendLine();
            // The add is a separate statement in the same command text, with double-quoted names
            // and the shared ON UPDATE/ON DELETE mapping appended on one line.
            sb.AppendFormat("ALTER TABLE \"{0}\" ", key.TableName);
            sb.AppendFormat("ADD CONSTRAINT \"{0}\" FOREIGN KEY (\"{1}\") REFERENCES \"{2}\" (\"{3}\")", key.ConstraintName, key.ColumnName, key.ForeignTableName, key.ForeignColumnName);
            if (key.UpdateRule != ForeignKeyRule.None)
            {
                switch (key.UpdateRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON UPDATE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON UPDATE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON UPDATE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON UPDATE NO ACTION");
                        break;
                }
            }
            if (key.DeleteRule != ForeignKeyRule.None)
            {
                switch (key.DeleteRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON DELETE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON DELETE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON DELETE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON DELETE NO ACTION");
                        break;
                }
            }
            sb.Append(";");
            // The command text holds both statements, and true is returned after ExecuteCommand
            // completes.
            ado.ExecuteCommand(sb.ToString());
            return true;
        }

        /// <summary>
        /// 添加TDSQL表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddTDSQLForeignKey(this IAdo ado, TableForeignKey key)
        {
            StringBuilder sb = new();
            // The drop uses DROP FOREIGN KEY IF EXISTS, with backtick-quoted names, so there is no
            // session variable or prepared statement as in the MySQL builder.
            sb.AppendFormat("ALTER TABLE `{0}` ", key.TableName);
            sb.AppendFormat("DROP FOREIGN KEY IF EXISTS `{0}`;", key.ConstraintName);
            sb.AppendLine();
            // The add follows in the same command text, with backtick quoting and the shared rule
            // mapping. None omits a clause, and unlisted values become NO ACTION.
            sb.AppendFormat("ALTER TABLE `{0}` ", key.TableName);
            sb.AppendFormat("ADD CONSTRAINT `{0}` FOREIGN KEY (`{1}`) REFERENCES `{2}` (`{3}`)", key.ConstraintName, key.ColumnName, key.ForeignTableName, key.ForeignColumnName);
            if (key.UpdateRule != ForeignKeyRule.None)
            {
                switch (key.UpdateRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON UPDATE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON UPDATE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON UPDATE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON UPDATE NO ACTION");
                        break;
                }
            }
            if (key.DeleteRule != ForeignKeyRule.None)
            {
                switch (key.DeleteRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON DELETE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON DELETE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON DELETE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON DELETE NO ACTION");
                        break;
                }
            }
            sb.Append(";");
            // Both statements go out in one ExecuteCommand call, and true is returned once it
            // completes.
            ado.ExecuteCommand(sb.ToString());
            return true;
        }

        /// <summary>
        /// 添加Hana表外键
        /// </summary>
        /// <param name="ado"></param>
        /// <param name="key">外键信息实体</param>
        /// <returns></returns>
        private static bool AddHanaForeignKey(this IAdo ado, TableForeignKey key)
        {
            StringBuilder sb = new();
            // The DO BEGIN block, the existence test and the drop are written on one line. Only
            // the END IF; END; at the end is followed by line breaks, which separate the block
            // from the ALTER TABLE.
            sb.AppendFormat("DO BEGIN ");
            // The existence test reads M_CONSTRAINTS by constraint name only. If a match is found,
            // the constraint is dropped from TableName, quoted with double quotes, before the add.
            sb.AppendFormat("IF EXISTS (SELECT * FROM M_CONSTRAINTS WHERE CONSTRAINT_NAME = '{0}') THEN ", key.ConstraintName);
            sb.AppendFormat("ALTER TABLE \"{0}\" DROP CONSTRAINT \"{1}\"; ", key.TableName, key.ConstraintName);
            sb.AppendLine("END IF; END;");
            sb.AppendLine();
            // The add uses double-quoted identifiers, so names keep their case. The rule clauses
            // are appended on the same line using the shared mapping.
            sb.AppendFormat("ALTER TABLE \"{0}\" ", key.TableName);
            sb.AppendFormat("ADD CONSTRAINT \"{0}\" FOREIGN KEY (\"{1}\") REFERENCES \"{2}\" (\"{3}\")", key.ConstraintName, key.ColumnName, key.ForeignTableName, key.ForeignColumnName);
            if (key.UpdateRule != ForeignKeyRule.None)
            {
                switch (key.UpdateRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON UPDATE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON UPDATE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON UPDATE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON UPDATE NO ACTION");
                        break;
                }
            }
            if (key.DeleteRule != ForeignKeyRule.None)
            {
                switch (key.DeleteRule)
                {
                    case ForeignKeyRule.Cascade:
                        sb.Append(" ON DELETE CASCADE");
                        break;
                    case ForeignKeyRule.SetNull:
                        sb.Append(" ON DELETE SET NULL");
                        break;
                    case ForeignKeyRule.SetDefault:
                        sb.Append(" ON DELETE SET DEFAULT");
                        break;
                    default:
                        sb.Append(" ON DELETE NO ACTION");
                        break;
                }
            }
            sb.Append(";");
            // The block and the add are sent as a single command, and true is returned after
            // ExecuteCommand completes.
            ado.ExecuteCommand(sb.ToString());
            return true;
        }
        /// <summary>
        /// Checks a string by handing it to JToken.Parse and returning true if parsing succeeds.
        /// Only JsonReaderException becomes false, and any other exception type raised by the parse
        /// goes up to the caller. For example, "{\"a\":1}" gives true and "{a:" gives false.
        /// </summary>
        private static bool IsValidJson(string jsonString)
        {
            try
            {
                // The parsed token is discarded, because only whether Parse throws matters here.
                JToken.Parse(jsonString);
                return true; // 解析成功，是合法的 JSON
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                return false; // 解析失败，不是合法的 JSON
            }
        }
    }
}
