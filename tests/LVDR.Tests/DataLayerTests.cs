/*
 * Tests DataProvider against the database. Each test creates rows under a random name, writes them
 * with the matching Update call, reads them back through a fresh DataProvider, and deletes them in
 * a finally block. The tests cover renaming a group row by its key, changing one of several
 * Settings rows that share a name, and adding, changing and removing method parameters. A last
 * test checks a round trip through Encrypt and Decrypt.
 */
using System;
using System.Data;
using System.Linq;
using Seldara.LVDR;
using Seldara.LVDR.DB;
using Xunit;

namespace LVDR.Tests {
  // Needs the MariaDB database of db.sh; every test removes the rows it adds.
  public class DataLayerTests {
    const string Export = DataProvider.EXPORTMETHOD_export;

    /// <summary>
    /// Sixteen hex digits of a new GUID make clashes with names of other runs unlikely.
    /// </summary>
    static string NewName() => "test-" + Guid.NewGuid().ToString("N").Substring(0, 16);

    [Fact]
    public void RowsAreSavedFilledBackAndRenamedByTheirKey() {
      string name = NewName(), renamed = name + "-new";
      DataProvider dp = new DataProvider();
      LVDR_DataSet.BackupGroupsRow row = dp.DataSet.BackupGroups.NewBackupGroupsRow();
      row.Name = name;
      row.ExportHost = 2;
      row.ExportMethod = Export;
      dp.DataSet.BackupGroups.Rows.Add(row);
      dp.UpdateBackupGroups();
      try {
        // Single requires that new DataProvider(name) fills exactly this one group. SetID was
        // never set, and reading it through the typed row throws StrongTypingException, which
        // shows the column was saved as null.
        LVDR_DataSet.BackupGroupsRow saved = new DataProvider(name).DataSet.BackupGroups.Single();
        Assert.Equal(2, saved.ExportHost);
        Assert.Throws<StrongTypingException>(() => saved.SetID);
        // The Name is changed on the same row object and then updated, so the row is renamed in
        // place. A fresh fill finds the new name with the same export method and no longer finds
        // the old one.
        row.Name = renamed;
        dp.UpdateBackupGroups();
        LVDR_DataSet filled = new DataProvider().DataSet;
        Assert.Null(filled.BackupGroups.FindByName(name));
        Assert.Equal(Export, filled.BackupGroups.FindByName(renamed).ExportMethod);
      } finally {
        row.Delete();
        dp.UpdateBackupGroups();
      }
    }

    [Fact]
    public void OneSettingsRowIsChangedOrDeletedAmongRowsOfTheSameName() {
      string name = NewName();
      DataProvider dp = new DataProvider();
      // Two rows share the value b, so the update must single out one row rather than every row
      // with that name and value.
      foreach (string value in new[] { "a", "b", "b", "c" }) {
        LVDR_DataSet.SettingsRow added = dp.DataSet.Settings.NewSettingsRow();
        added.name = name;
        added.value = value;
        dp.DataSet.Settings.AddSettingsRow(added);
      }
      dp.UpdateSettings();
      try {
        DataProvider filled = new DataProvider();
        // Sorted by value the rows are a, b, b, c. Setting rows[1] (one of the two b rows) to x
        // and deleting c must leave a, b, x, which shows that only one b changed.
        LVDR_DataSet.SettingsRow[] rows = Settings(filled, name);
        rows[1].value = "x";
        rows[3].Delete();
        filled.UpdateSettings();
        Assert.Equal(new[] { "a", "b", "x" }, Settings(new DataProvider(), name).Select(r => r.value));
      } finally {
        DataProvider clean = new DataProvider();
        foreach (LVDR_DataSet.SettingsRow r in Settings(clean, name)) r.Delete();
        clean.UpdateSettings();
      }
    }

    [Fact]
    public void ChangeValueOfMethodParameterAddsChangesAndRemovesParameters() {
      string group = NewName();
      DataProvider dp = new DataProvider();
      try {
        // Returns true for parameter names the export method knows and false for any other name.
        // Nothing reaches the database until UpdateParameters.
        Assert.True(dp.ChangeValueOfMethodParameter(group, Export, DataProvider.PARAMETERNAME_GENERATIONS, 3));
        Assert.True(dp.ChangeValueOfMethodParameter(group, Export, DataProvider.PARAMETERNAME_JOBSPEREXPORTHOST, 3));
        Assert.False(dp.ChangeValueOfMethodParameter(group, Export, "not a parameter", 1));
        dp.UpdateParameters();
        Assert.Equal("3", Parameter(group, DataProvider.PARAMETERNAME_GENERATIONS));
        dp.ChangeValueOfMethodParameter(group, Export, DataProvider.PARAMETERNAME_GENERATIONS, 5);
        // After this update a fresh read finds no jobs-per-export-host row, so setting it to 9
        // removes it, while generations is changed to 5.
        dp.ChangeValueOfMethodParameter(group, Export, DataProvider.PARAMETERNAME_JOBSPEREXPORTHOST, 9);
        dp.UpdateParameters();
        Assert.Equal("5", Parameter(group, DataProvider.PARAMETERNAME_GENERATIONS));
        Assert.Null(Parameter(group, DataProvider.PARAMETERNAME_JOBSPEREXPORTHOST));
      } finally {
        // Deletes all of the group's parameter rows, including any an early failure left in
        // memory.
        foreach (DataRow r in dp.DataSet.Parameters.Select("BackupGroup = '" + group + "'")) r.Delete();
        dp.UpdateParameters();
      }
    }

    [Fact]
    public void EncryptIsDeterministicAndDecryptReversesIt() {
      // Calling Encrypt without the second argument gives the same text as passing false.
      // Encrypting equal inputs gave equal outputs.
      string secret = LVDRComponent.Encrypt("pass word");
      Assert.Equal(secret, LVDRComponent.Encrypt("pass word", false));
      Assert.NotEqual("pass word", secret);
      Assert.Equal("pass word", LVDRComponent.Decrypt(secret));
    }

    /// <summary>
    /// Rows marked deleted stay in the table until the update, so they are filtered out. Sorting by
    /// value gives a fixed order for indexing.
    /// </summary>
    static LVDR_DataSet.SettingsRow[] Settings(DataProvider dp, string name) =>
      dp.DataSet.Settings.Where(r => r.RowState != DataRowState.Deleted && r.name == name).OrderBy(r => r.value).ToArray();

    /// <summary>
    /// Reads through a new DataProvider so the value comes from the database. Returns null when no
    /// such row exists.
    /// </summary>
    static string Parameter(string group, string name) =>
      new DataProvider().FindByBackupGroupExportMethodName(group, Export, name)?.Value;
  }
}
