/*
 * Keeps license details and the client connection settings, which are stored as name/value rows in
 * the Settings table of the LVDRManager dataset. GetPurchasedLicense builds one shared instance on
 * first use by reading those rows and decrypting the password, then marks it valid only if
 * GetLicenseFromDSClient returns true. The Username, Password and Clients setters update the
 * instance field and write the change back to the same rows. LicenseString and Parse use one text
 * layout, and the static Types and Periods tables give id/text pairs for pick lists.
 */
namespace Seldara.LVDR {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.IO;
	using System.Windows.Forms;
	using Seldara.LVDR.DB;

    public class License {
        /// <summary>
        /// Shared instance handed out by GetPurchasedLicense; stays null until the first call.
        /// </summary>
        protected static License instance = null;

        protected string company;
        protected int vmCount;
        protected List<string> clientAddresses;
        protected string clientUsername;
        protected string clientPassword;
        protected int type;
        protected string dateofpurchase;

        protected bool bValid = false;
        public const int LicType_0 = 0;
        public const int LicType_1 = 1;

        protected static DataTable types;
        protected string currentClient = string.Empty;

        /// <summary>
        /// Stays -1 until Parse sets it; GetPeriod treats any value below 1 as unlimited.
        /// </summary>
        protected int period = -1;

        public License(string file) {
        }

        public License() {
        }

        /// <summary>
        /// Only the first call reads the Settings rows, so later changes to the rows do not reach
        /// the cached instance unless they go through its setters. Every "ClientAddress" row adds
        /// one entry, while for username and password the last matching row wins.
        /// </summary>
        public static License GetPurchasedLicense() {
            if (instance == null) {
                instance = new License();
                instance.clientAddresses = new List<string>();
                foreach (Seldara.LVDR.DB.LVDR_DataSet.SettingsRow row in LVDRManager.GetInstance().DbData.DataSet.Settings.Rows) {
                    if (row.name == "ClientAddress") {
                        instance.clientAddresses.Add(row.value);
                    } else if (row.name == "ClientUsername") {
                        instance.clientUsername = row.value;
                    } else if (row.name == "ClientPassword") {
                        instance.clientPassword = Seldara.LVDR.LVDRComponent.Decrypt(row.value, false);
                    }
                }

                if (instance.GetLicenseFromDSClient()) {
                    instance.bValid = true;
                }
            }

            return instance;
        }

        public string LicenseString
        {
            get {
                return "Company: " + company + "; License: " + type + "; VMs: " + vmCount + "; PurchaseDate: " + dateofpurchase + "; Period: " + period;
            }
        }

        /// <summary>
        /// Reads the layout LicenseString writes, so the markers must appear in that order: the
        /// company starts after the 9-character "Company: ". For "Company: Lab; License: 1; VMs: 4;
        /// ..." this gives company "Lab", type 1 and vmCount 4. Period runs to the end of the text.
        /// A missing marker makes IndexOf return -1, so Substring or int.Parse throws.
        /// </summary>
        protected void Parse(string text) {
            company = text.Substring(9, text.IndexOf("; License: ") - 9);
            vmCount = int.Parse(text.Substring(text.IndexOf("; VMs: ") + 7, text.IndexOf("; PurchaseDate: ") - (text.IndexOf("; VMs: ") + 7)));
            type = int.Parse(text.Substring(text.IndexOf("; License: ") + 11, text.IndexOf("; VMs: ") - (text.IndexOf("; License: ") + 11)));
            period = int.Parse(text.Substring(text.IndexOf("; Period: ") + 10));
            dateofpurchase = text.Substring(text.IndexOf("; PurchaseDate: ") + 16, text.IndexOf("; Period: ") - (text.IndexOf("; PurchaseDate: ") + 16));
        }                


        public bool GetLicenseFromDSClient() {
            return false;
        }

        /// <summary>
        /// Counts *.license files in the Client folder under InstallDir. The folder name is
        /// appended directly, so InstallDir must end with a separator. Any exception gives -1,
        /// which keeps a failure apart from a real count of 0.
        /// </summary>
        public static int LicenseFilesDetected {
            get {
                try {
                    DirectoryInfo dir = new DirectoryInfo(Props.GetAppSettings("InstallDir") + @"Client\");
                    return dir.GetFiles("*.license").Length;
                } catch {
                }
                return -1;
            }
        }

        public string GetCompany() {
            return company;
        }

        public int GetVMs() {
            return vmCount;
        }

        public bool Valid
        {
            get {
                return bValid;
            }
        }

        public string Username
        {
            get {
                return clientUsername;
            }
            // Updates the existing "ClientUsername" row if there is one, or adds it. It saves only
            // when the row is new or its value changed.
            set {
                clientUsername = value;
                LVDRManager DSvdrmgr = LVDRManager.GetInstance();
                Seldara.LVDR.DB.LVDR_DataSet.SettingsRow row_text = null;
                foreach (Seldara.LVDR.DB.LVDR_DataSet.SettingsRow row in DSvdrmgr.DbData.DataSet.Settings.Rows) {
                    if (row.name == "ClientUsername") {
                        row_text = row;
                        break;
                    }
                }
                if (row_text == null) {
                    row_text = DSvdrmgr.DbData.DataSet.Settings.NewSettingsRow();
                    row_text.name = "ClientUsername";
                    row_text.value = value;
                    DSvdrmgr.DbData.DataSet.Settings.Rows.Add(row_text);
                    DSvdrmgr.DbData.UpdateSettings();
                } else if (!row_text.value.Equals(value)) {
                    row_text.value = value;
                    DSvdrmgr.DbData.UpdateSettings();
                }
            }
        }

        public string CurrentClient
        {
            get {
                return currentClient;
            }
        }


        public string Password
        {
            get {
                return clientPassword;
            }
            // The field keeps the plain password, but the row holds the encrypted text, matching
            // the Decrypt done in GetPurchasedLicense.
            set {
                clientPassword = value;

                LVDRManager DSvdrmgr = LVDRManager.GetInstance();
                Seldara.LVDR.DB.LVDR_DataSet.SettingsRow row_text = null;
                foreach (Seldara.LVDR.DB.LVDR_DataSet.SettingsRow row in DSvdrmgr.DbData.DataSet.Settings.Rows) {
                    if (row.name == "ClientPassword") {
                        row_text = row;
                        break;
                    }
                }
                if (row_text == null) {
                    row_text = DSvdrmgr.DbData.DataSet.Settings.NewSettingsRow();
                    row_text.name = "ClientPassword";
                    row_text.value = Seldara.LVDR.LVDRComponent.Encrypt(value, false);
                    DSvdrmgr.DbData.DataSet.Settings.Rows.Add(row_text);
                    DSvdrmgr.DbData.UpdateSettings();
                } else {
                    // The new password is encrypted before the compare because the row holds the
                    // encrypted text. The write is skipped only when Encrypt gives the same output
                    // for the same input.
                    string curpassword = Seldara.LVDR.LVDRComponent.Encrypt(value, false);
                    if (!row_text.value.Equals(curpassword)) {
                        row_text.value = curpassword;
                        DSvdrmgr.DbData.UpdateSettings();
                    }
                }
            }
        }

        public List<string> Clients
        {
            get {
                return clientAddresses;
            }
            // Syncs the "ClientAddress" rows with the new list. Rows whose address is no longer
            // listed are deleted, and matching rows are recorded so the next loop adds rows only
            // for the new addresses.
            set {
                clientAddresses = value;
                LVDRManager DSvdrmgr = LVDRManager.GetInstance();
                List<string> foundclients = new List<string>();
                foreach (Seldara.LVDR.DB.LVDR_DataSet.SettingsRow row_text in DSvdrmgr.DbData.DataSet.Settings.Rows) {
                    if (row_text.name == "ClientAddress") {
                        if (!clientAddresses.Contains(row_text.value)) {
                            row_text.Delete();
                        } else {
                            foundclients.Add(row_text.value);
                        }
                    }
                }

                foreach (String client in clientAddresses) {
                    if (!foundclients.Contains(client)) {
                        Seldara.LVDR.DB.LVDR_DataSet.SettingsRow row_text = DSvdrmgr.DbData.DataSet.Settings.NewSettingsRow();
                        row_text.name = "ClientAddress";
                        row_text.value = client;
                        DSvdrmgr.DbData.DataSet.Settings.Rows.Add(row_text);
                    }
                }
                // Saves the changes first. AcceptChanges then marks the rows unchanged and drops
                // the deleted rows from the table.
                DSvdrmgr.DbData.UpdateSettings();
                DSvdrmgr.DbData.DataSet.Settings.AcceptChanges();
            }
        }

        public string GetLicenseType() {
            switch (type) {
            case LicType_0:
                return "Light";
            case LicType_1:
                return "Full";
            default:
                return "Unknown";
            }
        }
        public string GetPeriod() {
            // A period of 0 or the default -1 both read as "Unlimited", while 30 gives "30".
            if (period < 1)
                return "Unlimited";

            return "" + period;
        }
        public DateTime GetPurchaseDate() {
            // dateofpurchase is set only by Parse, so this depends on Parse having run with a date
            // text that DateTime.Parse accepts.
            return DateTime.Parse(dateofpurchase);
        }

        /// <summary>
        /// Builds a new table on each read. The columns are added without a type, so they default
        /// to string and the ids are stored as "0" and "1".
        /// </summary>
        public static DataTable Types {
            get {
                types = new DataTable();
                types.Columns.Add("id");
                types.Columns.Add("text");

                DataRow row = types.NewRow();
                row["id"] = LicType_0;
                row["text"] = "Light";
                types.Rows.Add(row);

                row = types.NewRow();
                row["id"] = LicType_1;
                row["text"] = "Full";
                types.Rows.Add(row);

                return types;
            }
        }

        /// <summary>
        /// Reuses the static types field for its table, so reading Types or Periods replaces what
        /// the other one stored there. The -1 row with empty text is the unlimited case shown by
        /// GetPeriod.
        /// </summary>
        public static DataTable Periods {
            get {
                types = new DataTable();
                types.Columns.Add("id");
                types.Columns.Add("text");

                DataRow row = types.NewRow();
                row["id"] = -1;
                row["text"] = "";
                types.Rows.Add(row);

                row = types.NewRow();
                row["id"] = 30;
                row["text"] = "30 days";
                types.Rows.Add(row);

                row = types.NewRow();
                row["id"] = 60;
                row["text"] = "60 days";
                types.Rows.Add(row);

                row = types.NewRow();
                row["id"] = 90;
                row["text"] = "90 days";
                types.Rows.Add(row);
                return types;
            }
        }
    }

}
