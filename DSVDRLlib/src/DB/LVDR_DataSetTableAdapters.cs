/*
 * Loads and saves tables of LVDR_DataSet over MySQL, using one connection string shared by every
 * adapter that must be set before Fill or Update runs. Fill selects every row of the table named
 * by the DataTable into it. Update builds its INSERT, UPDATE and DELETE statements from the
 * DataTable's columns on each call. MySqlDataAdapter then picks, for each row, the statement that
 * matches its row state. The subclasses add nothing, except that VcbProxyTableAdapter keeps its
 * HostInfo column out of writes.
 */
using System.ComponentModel;
using System.Data;
using System.Linq;
using MySqlConnector;

namespace Seldara.LVDR.DB.LVDR_DataSetTableAdapters
{
    /// <summary>
    /// Fills a table of LVDR_DataSet from the database table of the same name and writes its changes
    /// back: updates and deletes find the row by the original key values (all columns where the
    /// table has no key), auto-increment columns and the adapter's in-memory columns are not written.
    /// </summary>
    public class TableAdapter : Component
    {
        internal static string ConnectionString;
        /// <summary>
        /// Columns that exist only in the DataTable: they are left out of the written columns, and
        /// so also out of the row match used when the table has no primary key.
        /// </summary>
        readonly string[] memoryColumns;

        protected TableAdapter(params string[] memoryColumns)
        {
            this.memoryColumns = memoryColumns;
        }

        public bool ClearBeforeFill { get; set; } = true;

        public int Fill(DataTable dataTable)
        {
            // With ClearBeforeFill off, the loaded rows join those already in the table.
            if (ClearBeforeFill) dataTable.Clear();
            using (MySqlDataAdapter adapter = new MySqlDataAdapter("SELECT * FROM " + dataTable.TableName, ConnectionString))
                return adapter.Fill(dataTable);
        }

        public int Update(DataTable dataTable)
        {
            // Example: columns Id (auto-increment key), Name and HostInfo on the VcbProxy adapter
            // give written = [Name].
            string[] written = dataTable.Columns.Cast<DataColumn>().Where(c => !c.AutoIncrement && !memoryColumns.Contains(c.ColumnName)).Select(c => c.ColumnName).ToArray();
            string[] keys = dataTable.PrimaryKey.Length > 0 ? dataTable.PrimaryKey.Select(c => c.ColumnName).ToArray() : written;
            // The null-safe <=> also matches original NULL values; for key Id this gives " WHERE
            // `Id` <=> @o0 LIMIT 1", so at most one database row changes per data row.
            string where = " WHERE " + string.Join(" AND ", keys.Select((k, i) => "`" + k + "` <=> @o" + i)) + " LIMIT 1";
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
                using (MySqlDataAdapter adapter = new MySqlDataAdapter())
                {
                    adapter.InsertCommand = Command(connection, "INSERT INTO " + dataTable.TableName + " (" + string.Join(", ", written.Select(c => "`" + c + "`"))
                                                    + ") VALUES (" + string.Join(", ", written.Select((c, i) => "@c" + i)) + ")", written, new string[0]);
                    adapter.UpdateCommand = Command(connection, "UPDATE " + dataTable.TableName + " SET "
                                                    + string.Join(", ", written.Select((c, i) => "`" + c + "` = @c" + i)) + where, written, keys);
                    // A deleted row keeps only its original values, so the delete binds nothing
                    // but the @o key parameters.
                    adapter.DeleteCommand = Command(connection, "DELETE FROM " + dataTable.TableName + where, new string[0], keys);
                    return adapter.Update(dataTable);
                }
        }

        static MySqlCommand Command(MySqlConnection connection, string sql, string[] current, string[] original)
        {
            MySqlCommand command = new MySqlCommand(sql, connection);
            // Parameter @ci carries the current value of column current[i], in the same order as
            // the @c names placed in the SQL.
            for (int i = 0; i < current.Length; i++)
                command.Parameters.Add(new MySqlParameter { ParameterName = "@c" + i, SourceColumn = current[i] });
            // Binding original values lets the WHERE find the row as it was loaded, even after its
            // key columns were edited.
            for (int i = 0; i < original.Length; i++)
                command.Parameters.Add(new MySqlParameter { ParameterName = "@o" + i, SourceColumn = original[i], SourceVersion = DataRowVersion.Original });
            return command;
        }
    }

    public class BackupGroupsTableAdapter : TableAdapter { }
    public class BackupItemsTableAdapter : TableAdapter { }
    public class HostsTableAdapter : TableAdapter { }
    public class ParametersTableAdapter : TableAdapter { }
    public class ExportMethodsTableAdapter : TableAdapter { }
    public class MethodParametersTableAdapter : TableAdapter { }
    public class MailRecipientsTableAdapter : TableAdapter { }
    public class MailSettingsTableAdapter : TableAdapter { }
    public class SmartElementsTableAdapter : TableAdapter { }
    public class DisabledElementsTableAdapter : TableAdapter { }
    public class VcbProxyTableAdapter : TableAdapter { public VcbProxyTableAdapter() : base("HostInfo") { } }
    public class ProxyGroupTableAdapter : TableAdapter { }
    public class ProxyGroupEsxTableAdapter : TableAdapter { }
    public class SettingsTableAdapter : TableAdapter { }
    public class BackupGroupVmIncBrootTableAdapter : TableAdapter { }
}
