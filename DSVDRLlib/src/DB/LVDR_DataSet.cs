/*
 * A typed DataSet whose tables are all built by Init from short column-spec strings rather than
 * from an XSD schema. The generic Table<R> parses each spec into columns and an optional primary
 * key, and makes every new row an instance of R by reflection. The Row base class maps each typed
 * property to the column of the same name through CallerMemberName. Both constructors call Init,
 * so the public constructor and the serialization constructor yield the same set of tables,
 * columns, defaults and relation before any data is loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Seldara.LVDR.DB
{
    /// <summary>
    /// The configuration tables (filled and saved by the TableAdapters) and the in-memory inventory
    /// tables. Columns are given as "name [type] [auto]", the type being a System type name
    /// (string when left out).
    /// </summary>
    [Serializable]
    public class LVDR_DataSet : DataSet
    {
        /// <summary>
        /// Each table property is assigned once, inside Init, and only its private setter can
        /// change it, so callers always see the instances that are registered in Tables.
        /// </summary>
        public BackupGroupsDataTable BackupGroups { get; private set; }
        public BackupItemsDataTable BackupItems { get; private set; }
        public HostsDataTable Hosts { get; private set; }
        public ParametersDataTable Parameters { get; private set; }
        public ExportMethodsDataTable ExportMethods { get; private set; }
        public MethodParametersDataTable MethodParameters { get; private set; }
        /// <summary>
        /// Table&lt;DataRow&gt; yields plain DataRow objects with no typed properties, so
        /// MailRecipients and Disks are read and written by column name through the indexer.
        /// </summary>
        public Table<DataRow> MailRecipients { get; private set; }
        public MailSettingsDataTable MailSettings { get; private set; }
        public SmartElementsDataTable SmartElements { get; private set; }
        public Table<DisabledElementsRow> DisabledElements { get; private set; }
        public Table<VcbProxyRow> VcbProxy { get; private set; }
        public Table<ProxyGroupRow> ProxyGroup { get; private set; }
        public Table<ProxyGroupEsxRow> ProxyGroupEsx { get; private set; }
        public SettingsDataTable Settings { get; private set; }
        public BackupGroupVmIncBrootDataTable BackupGroupVmIncBroot { get; private set; }
        public PhysicalMachineDataTable PhysicalMachine { get; private set; }
        public VirtualMachinesDataTable VirtualMachines { get; private set; }
        public VmGroupsDataTable VmGroups { get; private set; }
        public Table<VmGroupsDisksRow> VmGroupsDisks { get; private set; }
        public Table<DataRow> Disks { get; private set; }
        public VcbProxyDisksDataTable VcbProxyDisks { get; private set; }
        /// <summary>
        /// Set in Init. It links each VmGroups row to the VmGroupsDisks rows that share its GroupId
        /// and VM name, and is used for navigation such as GetChildRows.
        /// </summary>
        public DataRelation relationVmGroups_VmGroupsDisks;

        /// <summary>
        /// Builds the empty tables, defaults and relation. Rows come from the TableAdapters or from
        /// code that adds them.
        /// </summary>
        public LVDR_DataSet()
        {
            Init();
        }

        // Remoting: the tables are built here, then filled from the serialized data.
        protected LVDR_DataSet(SerializationInfo info, StreamingContext context) : base(info, context, false)
        {
            // Passing false to the base constructor stops it from building a schema out of the
            // serialized data. Init has to run before GetSerializationData, or there would be no
            // tables for the data to be loaded into.
            Init();
            GetSerializationData(info, context);
        }

        void Init()
        {
            // Tables are added in this order, so Tables[0] is BackupGroups and so on. Reordering
            // the list changes index-based lookups but not name-based ones.
            DataSetName = "LVDR_DataSet";
            // Each spec is "name [type] [auto]", separated by commas. For example "id Int32 auto,
            // host" gives an Int32 auto-increment column id and a string column host. The third
            // argument lists the primary-key columns, and null means the table has no key.
            Tables.AddRange(new DataTable[]
            {
                BackupGroups = new BackupGroupsDataTable(), BackupItems = new BackupItemsDataTable(), Hosts = new HostsDataTable(),
                Parameters = new ParametersDataTable(), ExportMethods = new ExportMethodsDataTable(),
                MethodParameters = new MethodParametersDataTable(), MailRecipients = new Table<DataRow>("MailRecipients", "MailAddress", null),
                MailSettings = new MailSettingsDataTable(), SmartElements = new SmartElementsDataTable(),
                DisabledElements = new Table<DisabledElementsRow>("DisabledElements", "BackupGroup, Type, ReferenceKey", "BackupGroup, Type, ReferenceKey"),
                VcbProxy = new Table<VcbProxyRow>("VcbProxy", "id Int32 auto, host, username, passphrase, HostInfo", "host"),
                ProxyGroup = new Table<ProxyGroupRow>("ProxyGroup", "id Int32 auto, startIp, endIp, netMask, gateway, network, datastore", "id"),
                ProxyGroupEsx = new Table<ProxyGroupEsxRow>("ProxyGroupEsx", "proxygroupId Int32, esxIp", "esxIp, proxygroupId"),
                Settings = new SettingsDataTable(), BackupGroupVmIncBroot = new BackupGroupVmIncBrootDataTable(),
                PhysicalMachine = new PhysicalMachineDataTable(), VirtualMachines = new VirtualMachinesDataTable(), VmGroups = new VmGroupsDataTable(),
                VmGroupsDisks = new Table<VmGroupsDisksRow>("VmGroupsDisks", "GroupId, vmName, BusNumber Int32, UnitNumber Int32, Index Int32, Key Int32, Label, Size Decimal, DatastorePath, Excluded Boolean", null),
                Disks = new Table<DataRow>("Disks", "vmName, BusNumber Int32, UnitNumber Int32, Label, Key Int32, Size Decimal, DatastorePath", null),
                VcbProxyDisks = new VcbProxyDisksDataTable()
            });
            // A primary-key column does not accept DBNull. The empty-string defaults let a
            // DisabledElements row be added with only BackupGroup set, giving the key (group, "",
            // "").
            DisabledElements.Columns["Type"].DefaultValue = DisabledElements.Columns["ReferenceKey"].DefaultValue = "";
            // Without this default, reading Excluded on a row that never set it would throw
            // StrongTypingException in Row.Get.
            VmGroupsDisks.Columns["Excluded"].DefaultValue = false;
            // The parent columns are VmGroups' key (GroupId, VmName), matched position by position
            // to the child's GroupId and vmName. Passing false creates no foreign-key constraint,
            // so disk rows may exist without a matching group row, and deleting a group does not
            // cascade to its disks.
            relationVmGroups_VmGroupsDisks = Relations.Add("VmGroups_VmGroupsDisks", VmGroups.PrimaryKey,
                                             new[] { VmGroupsDisks.Columns["GroupId"], VmGroupsDisks.Columns["vmName"] }, false);
        }

        /// <summary>
        /// A DataTable whose rows are all of type R. It is enumerable as R and gives subclasses
        /// typed New, Find and Add helpers.
        /// </summary>
        public class Table<R> : DataTable, IEnumerable<R> where R : DataRow
        {
            public Table(string name, string columns, string key) : base(name)
            {
                // Each spec entry is trimmed, then split on single spaces. "Size Decimal" gives
                // ["Size", "Decimal"], and the type is resolved as Type.GetType("System.Decimal").
                // An entry with one word becomes a string column.
                foreach (string[] c in columns.Split(',').Select(c => c.Trim().Split(' ')))
                {
                    DataColumn col = Columns.Add(c[0], c.Length > 1 ? Type.GetType("System." + c[1]) : typeof(string));
                    // Any third word turns on auto-increment, not only "auto". The seed of 1 is
                    // set on every column but only matters when AutoIncrement is true, so the
                    // first row added to VcbProxy gets id 1.
                    col.AutoIncrement = c.Length > 2;
                    col.AutoIncrementSeed = 1;
                }
                // Key columns are looked up by trimmed name, in the order given, and that order is
                // the order Find expects its values in. With a null key no primary key is set, and
                // Rows.Find then throws MissingPrimaryKeyException.
                if (key != null) PrimaryKey = key.Split(',').Select(k => Columns[k.Trim()]).ToArray();
            }

            /// <summary>
            /// Casts the row at the given position to R. An index outside 0..Count-1 throws.
            /// </summary>
            public R this[int index] => (R)Rows[index];
            /// <summary>
            /// Enumerates Rows as it stands, which includes rows marked Deleted until AcceptChanges
            /// runs. Reading a column of such a row throws.
            /// </summary>
            public IEnumerator<R> GetEnumerator() => Rows.Cast<R>().GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
            /// <summary>
            /// Together with NewRowFromBuilder this makes NewRow, Rows.Add(values) and
            /// deserialization all create R instances, which is what lets the casts to R in this
            /// class succeed.
            /// </summary>
            protected override Type GetRowType() => typeof(R);
            /// <summary>
            /// The typed row constructors are internal, so NonPublic binding is needed to reach
            /// them. Every R must declare a constructor that takes a single DataRowBuilder, or row
            /// creation fails at runtime.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) =>
            (R)Activator.CreateInstance(typeof(R), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { builder }, null);
            /// <summary>
            /// Returns a detached row with column defaults applied. It is not in the table until it
            /// is passed to Add or Rows.Add.
            /// </summary>
            protected R New() => (R)NewRow();
            /// <summary>
            /// Key values must follow the primary-key column order. Returns null when no row
            /// matches, since casting null to R is allowed.
            /// </summary>
            protected R Find(params object[] key) => (R)Rows.Find(key);
            /// <summary>
            /// Adds the row and returns that same row so a call can be chained. A duplicate primary
            /// key throws ConstraintException, and adding a row that belongs to another table
            /// throws.
            /// </summary>
            protected R Add(R row)
            {
                Rows.Add(row);
                return row;
            }
        }

        /// <summary>Typed access to a column named as the property; DBNull throws StrongTypingException.</summary>
        public abstract class Row : DataRow
        {
            protected Row(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// CallerMemberName supplies the calling property's name, so each property reads the
            /// column of the same name; for example VmGroupsRow.UUID reads "UUID". The final cast
            /// is an unbox, so T must match the column's type exactly: an Int32 column read as int
            /// works, but read as long it throws InvalidCastException.
            /// </summary>
            protected T Get<T>([CallerMemberName] string column = null)
            {
                object value = this[column];
                if (value is DBNull) throw new StrongTypingException("The value for column '" + column + "' in table '" + Table.TableName + "' is DBNull.", null);
                return (T)value;
            }

            /// <summary>
            /// A null value is stored as DBNull, so a later Get on that column throws
            /// StrongTypingException instead of returning null.
            /// </summary>
            protected void Set(object value, [CallerMemberName] string column = null)
            {
                this[column] = value ?? DBNull.Value;
            }
        }

        public class BackupGroupsDataTable : Table<BackupGroupsRow>
        {
            /// <summary>
            /// Keyed by Name, so FindByName locates a group by its name and two groups cannot share
            /// a name.
            /// </summary>
            public BackupGroupsDataTable() : base("BackupGroups", "Name, SetID Int32, VcHost Int32, ExportHost Int32, ExportMethod", "Name") { }
            public BackupGroupsRow NewBackupGroupsRow() => New();
            public BackupGroupsRow FindByName(string Name) => Find(Name);
        }

        public class BackupGroupsRow : Row
        {
            internal BackupGroupsRow(DataRowBuilder builder) : base(builder) { }
            public string Name { get => Get<string>(); set => Set(value); }
            public int SetID { get => Get<int>(); set => Set(value); }
            public int VcHost { get => Get<int>(); set => Set(value); }
            public int ExportHost { get => Get<int>(); set => Set(value); }
            public string ExportMethod { get => Get<string>(); set => Set(value); }
        }

        public class BackupItemsDataTable : Table<BackupItemsRow>
        {
            /// <summary>
            /// The key has three string columns, so one ID may appear once for each combination of
            /// backup group and disk.
            /// </summary>
            public BackupItemsDataTable() : base("BackupItems", "ID, backupGroup, disk, datacenter, maxGen Int32, sourceHost Int32", "ID, backupGroup, disk") { }
            public BackupItemsRow NewBackupItemsRow() => New();
            public BackupItemsRow FindByIDbackupGroupdisk(string ID, string backupGroup, string disk) => Find(ID, backupGroup, disk);
        }

        public class BackupItemsRow : Row
        {
            internal BackupItemsRow(DataRowBuilder builder) : base(builder) { }
            public string ID { get => Get<string>(); set => Set(value); }
            public string backupGroup { get => Get<string>(); set => Set(value); }
            public string disk { get => Get<string>(); set => Set(value); }
            public string datacenter { get => Get<string>(); set => Set(value); }
            public int maxGen { get => Get<int>(); set => Set(value); }
            public int sourceHost { get => Get<int>(); set => Set(value); }
        }

        public class HostsDataTable : Table<HostsRow>
        {
            /// <summary>
            /// Keyed by CredentialsID, which has no auto flag, so every row must set it before it
            /// is added.
            /// </summary>
            public HostsDataTable() : base("Hosts", "CredentialsID Int32, Address, UserName, Password, IsVirtualCenter Boolean, IsPhysical Boolean", "CredentialsID") { }
            public HostsRow NewHostsRow() => New();
            public HostsRow FindByCredentialsID(int CredentialsID) => Find(CredentialsID);
        }

        public class HostsRow : Row
        {
            internal HostsRow(DataRowBuilder builder) : base(builder) { }
            public int CredentialsID { get => Get<int>(); set => Set(value); }
            public string Address { get => Get<string>(); set => Set(value); }
            public string UserName { get => Get<string>(); set => Set(value); }
            public string Password { get => Get<string>(); set => Set(value); }
            public bool IsVirtualCenter { get => Get<bool>(); set => Set(value); }
            public bool IsPhysical { get => Get<bool>(); set => Set(value); }
        }

        public class ParametersDataTable : Table<ParametersRow>
        {
            /// <summary>
            /// One value per parameter Name for each backup group and export method. Adding a
            /// second row with the same three key values throws.
            /// </summary>
            public ParametersDataTable() : base("Parameters", "BackupGroup, ExportMethod, Name, Value", "BackupGroup, ExportMethod, Name") { }
            public ParametersRow NewParametersRow() => New();
            public ParametersRow AddParametersRow(ParametersRow row) => Add(row);
        }

        public class ParametersRow : Row
        {
            internal ParametersRow(DataRowBuilder builder) : base(builder) { }
            public string BackupGroup { get => Get<string>(); set => Set(value); }
            public string ExportMethod { get => Get<string>(); set => Set(value); }
            public string Name { get => Get<string>(); set => Set(value); }
            public string Value { get => Get<string>(); set => Set(value); }
        }

        public class ExportMethodsDataTable : Table<ExportMethodsRow>
        {
            public ExportMethodsDataTable() : base("ExportMethods", "Name", "Name") { }
            public ExportMethodsRow NewExportMethodsRow() => New();
        }

        public class ExportMethodsRow : Row
        {
            internal ExportMethodsRow(DataRowBuilder builder) : base(builder) { }
            public string Name { get => Get<string>(); set => Set(value); }
        }

        public class MethodParametersDataTable : Table<MethodParametersRow>
        {
            /// <summary>
            /// The key includes ParameterValue, so one method parameter can hold several candidate
            /// values, each with its own IsDefault and IsFreeText flags.
            /// </summary>
            public MethodParametersDataTable() : base("MethodParameters", "ExportMethod, ParameterName, ParameterValue, IsDefault Boolean, IsFreeText Boolean", "ExportMethod, ParameterName, ParameterValue") { }
            public MethodParametersRow NewMethodParametersRow() => New();
            public MethodParametersRow FindByExportMethodParameterNameParameterValue(string ExportMethod, string ParameterName, string ParameterValue) => Find(ExportMethod, ParameterName, ParameterValue);
        }

        public class MethodParametersRow : Row
        {
            internal MethodParametersRow(DataRowBuilder builder) : base(builder) { }
            public string ExportMethod { get => Get<string>(); set => Set(value); }
            public string ParameterName { get => Get<string>(); set => Set(value); }
            public string ParameterValue { get => Get<string>(); set => Set(value); }
            public bool IsDefault { get => Get<bool>(); set => Set(value); }
            public bool IsFreeText { get => Get<bool>(); set => Set(value); }
        }

        public class MailSettingsDataTable : Table<MailSettingsRow>
        {
            /// <summary>
            /// Has no primary key, so nothing limits the table to one row. Only three of its
            /// columns have typed properties on MailSettingsRow; the others are reached through the
            /// indexer.
            /// </summary>
            public MailSettingsDataTable() : base("MailSettings", "OutgoingServerAddress, OutgoingServerPort Int32, UseSSL Boolean, UserName, Password, SenderAddress, LogFileDir", null) { }
            public MailSettingsRow NewMailSettingsRow() => New();
        }

        public class MailSettingsRow : Row
        {
            internal MailSettingsRow(DataRowBuilder builder) : base(builder) { }
            public string OutgoingServerAddress { get => Get<string>(); set => Set(value); }
            public string Password { get => Get<string>(); set => Set(value); }
            public string LogFileDir { get => Get<string>(); set => Set(value); }
        }

        public class SmartElementsDataTable : Table<SmartElementsRow>
        {
            /// <summary>
            /// Every column is part of the key, so a row records only that an element exists for a
            /// group. Rows are created through the inherited NewRow, since no typed factory is
            /// declared here.
            /// </summary>
            public SmartElementsDataTable() : base("SmartElements", "backupgroup, type, referenceKey", "backupgroup, type, referenceKey") { }
            public SmartElementsRow FindBybackupgrouptypereferenceKey(string backupgroup, string type, string referenceKey) => Find(backupgroup, type, referenceKey);
        }

        public class SmartElementsRow : Row
        {
            internal SmartElementsRow(DataRowBuilder builder) : base(builder) { }
            public string backupgroup { get => Get<string>(); set => Set(value); }
        }

        /// <summary>
        /// Its table is the DisabledElements Table&lt;DisabledElementsRow&gt; built in Init. Only
        /// BackupGroup is typed; Type and ReferenceKey are read by name and default to "".
        /// </summary>
        public class DisabledElementsRow : Row
        {
            internal DisabledElementsRow(DataRowBuilder builder) : base(builder) { }
            public string BackupGroup { get => Get<string>(); set => Set(value); }
        }

        /// <summary>
        /// Its table is keyed by host, not by the auto-increment id, which this row does not
        /// expose.
        /// </summary>
        public class VcbProxyRow : Row
        {
            internal VcbProxyRow(DataRowBuilder builder) : base(builder) { }
            public string host { get => Get<string>(); set => Set(value); }
            public string username { get => Get<string>(); set => Set(value); }
            public string passphrase { get => Get<string>(); set => Set(value); }
            public string HostInfo { get => Get<string>(); set => Set(value); }
        }

        public class ProxyGroupRow : Row
        {
            internal ProxyGroupRow(DataRowBuilder builder) : base(builder) { }
            public int id { get => Get<int>(); set => Set(value); }
            public string startIp { get => Get<string>(); set => Set(value); }
            public string endIp { get => Get<string>(); set => Set(value); }
            public string netMask { get => Get<string>(); set => Set(value); }
            public string gateway { get => Get<string>(); set => Set(value); }
            public string network { get => Get<string>(); set => Set(value); }
            public string datastore { get => Get<string>(); set => Set(value); }
        }

        /// <summary>
        /// Its key is (esxIp, proxygroupId) in that order, so one ESX address can belong to several
        /// proxy groups but only once to each.
        /// </summary>
        public class ProxyGroupEsxRow : Row
        {
            internal ProxyGroupEsxRow(DataRowBuilder builder) : base(builder) { }
            public int proxygroupId { get => Get<int>(); set => Set(value); }
            public string esxIp { get => Get<string>(); set => Set(value); }
        }

        public class SettingsDataTable : Table<SettingsRow>
        {
            /// <summary>
            /// Has no key, so several rows may share the same name. Lookups by name have to scan
            /// the table, and a scan may match more than one row.
            /// </summary>
            public SettingsDataTable() : base("Settings", "name, value", null) { }
            public SettingsRow NewSettingsRow() => New();
            public SettingsRow AddSettingsRow(SettingsRow row) => Add(row);
        }

        public class SettingsRow : Row
        {
            internal SettingsRow(DataRowBuilder builder) : base(builder) { }
            public string name { get => Get<string>(); set => Set(value); }
            public string value { get => Get<string>(); set => Set(value); }
        }

        public class BackupGroupVmIncBrootDataTable : Table<BackupGroupVmIncBrootRow>
        {
            public BackupGroupVmIncBrootDataTable() : base("BackupGroupVmIncBroot", "backupGroup, vmValue, PathApiFormatted", "backupGroup, vmValue") { }
            public BackupGroupVmIncBrootRow NewBackupGroupVmIncBrootRow() => New();
            public BackupGroupVmIncBrootRow FindBybackupGroupvmValue(string backupGroup, string vmValue) => Find(backupGroup, vmValue);
        }

        public class BackupGroupVmIncBrootRow : Row
        {
            internal BackupGroupVmIncBrootRow(DataRowBuilder builder) : base(builder) { }
            public string backupGroup { get => Get<string>(); set => Set(value); }
            public string vmValue { get => Get<string>(); set => Set(value); }
            public string PathApiFormatted { get => Get<string>(); set => Set(value); }
        }

        public class PhysicalMachineDataTable : Table<PhysicalMachineRow>
        {
            /// <summary>
            /// host is the key, and id auto-increments from 1 but is not part of the key.
            /// FindByhost returns null for an unknown host.
            /// </summary>
            public PhysicalMachineDataTable() : base("PhysicalMachine", "id Int32 auto, host, username, passphrase, DiskInfo, DiskSpaceInKB", "host") { }
            public PhysicalMachineRow NewPhysicalMachineRow() => New();
            public PhysicalMachineRow AddPhysicalMachineRow(PhysicalMachineRow row) => Add(row);
            public PhysicalMachineRow FindByhost(string host) => Find(host);
        }

        public class PhysicalMachineRow : Row
        {
            internal PhysicalMachineRow(DataRowBuilder builder) : base(builder) { }
            public int id { get => Get<int>(); set => Set(value); }
            public string host { get => Get<string>(); set => Set(value); }
            public string username { get => Get<string>(); set => Set(value); }
            public string passphrase { get => Get<string>(); set => Set(value); }
            public string DiskInfo { get => Get<string>(); set => Set(value); }
            public string DiskSpaceInKB { get => Get<string>(); set => Set(value); }
        }

        // Name holds the VM's Value (the key callers find by); DisplayName its name in the inventory.
        public class VirtualMachinesDataTable : Table<VirtualMachinesRow>
        {
            public VirtualMachinesDataTable() : base("VirtualMachines", "DisplayName, Name, UUID, DatastoreName, DatastoreUrl", "Name") { }
            /// <summary>
            /// Values are taken in column order, so DisplayName must be first. The returned DataRow
            /// is a VirtualMachinesRow because Table creates R instances. A duplicate Name throws
            /// ConstraintException.
            /// </summary>
            public VirtualMachinesRow AddVirtualMachinesRow(string DisplayName, string Name, string UUID, string DatastoreName, string DatastoreUrl) =>
            (VirtualMachinesRow)Rows.Add(DisplayName, Name, UUID, DatastoreName, DatastoreUrl);
        }

        /// <summary>
        /// DisplayName has no typed property here and is read through the indexer.
        /// </summary>
        public class VirtualMachinesRow : Row
        {
            internal VirtualMachinesRow(DataRowBuilder builder) : base(builder) { }
            public string Name { get => Get<string>(); set => Set(value); }
            public string UUID { get => Get<string>(); set => Set(value); }
            public string DatastoreName { get => Get<string>(); set => Set(value); }
            public string DatastoreUrl { get => Get<string>(); set => Set(value); }
        }

        public class VmGroupsDataTable : Table<VmGroupsRow>
        {
            /// <summary>
            /// Its (GroupId, VmName) key is the parent side of relationVmGroups_VmGroupsDisks. The
            /// Index column has no typed property on VmGroupsRow.
            /// </summary>
            public VmGroupsDataTable() : base("VmGroups", "GroupId, VmName, UUID, DatastoreName, DatastoreUrl, Index Int32", "GroupId, VmName") { }
            public VmGroupsRow NewVmGroupsRow() => New();
            public VmGroupsRow FindByGroupIdVmName(string GroupId, string VmName) => Find(GroupId, VmName);
        }

        public class VmGroupsRow : Row
        {
            internal VmGroupsRow(DataRowBuilder builder) : base(builder) { }
            public string GroupId { get => Get<string>(); set => Set(value); }
            public string VmName { get => Get<string>(); set => Set(value); }
            public string UUID { get => Get<string>(); set => Set(value); }
            public string DatastoreName { get => Get<string>(); set => Set(value); }
            public string DatastoreUrl { get => Get<string>(); set => Set(value); }
        }

        /// <summary>
        /// Its table has no key, so the same disk may appear more than once for a VM. Excluded
        /// reads as false unless it is set, because of its column default.
        /// </summary>
        public class VmGroupsDisksRow : Row
        {
            internal VmGroupsDisksRow(DataRowBuilder builder) : base(builder) { }
            public string GroupId { get => Get<string>(); set => Set(value); }
            public string vmName { get => Get<string>(); set => Set(value); }
            public int BusNumber { get => Get<int>(); set => Set(value); }
            public int UnitNumber { get => Get<int>(); set => Set(value); }
            public int Index { get => Get<int>(); set => Set(value); }
            public int Key { get => Get<int>(); set => Set(value); }
            public string Label { get => Get<string>(); set => Set(value); }
            public decimal Size { get => Get<decimal>(); set => Set(value); }
            public string DatastorePath { get => Get<string>(); set => Set(value); }
            public bool Excluded { get => Get<bool>(); set => Set(value); }
        }

        public class VcbProxyDisksDataTable : Table<VcbProxyDisksRow>
        {
            /// <summary>
            /// Has no key, so a host may be listed with any number of disks, including the same
            /// disk twice.
            /// </summary>
            public VcbProxyDisksDataTable() : base("VcbProxyDisks", "host, Disk", null) { }
            public VcbProxyDisksRow NewVcbProxyDisksRow() => New();
            public VcbProxyDisksRow AddVcbProxyDisksRow(VcbProxyDisksRow row) => Add(row);
        }

        public class VcbProxyDisksRow : Row
        {
            internal VcbProxyDisksRow(DataRowBuilder builder) : base(builder) { }
            public string host { get => Get<string>(); set => Set(value); }
            public string Disk { get => Get<string>(); set => Set(value); }
        }
    }
}
