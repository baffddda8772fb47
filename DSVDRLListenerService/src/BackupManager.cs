/*
 * Runs one backup group in the background and lets a client poll its state. PerformBackup looks up
 * the group whose SetID matches reqID in tm's dataset and starts a BackgroundWorker, whose DoWork
 * builds an LVDRBackup for that group and runs it. While the run is active, tb holds the backup,
 * and GetLogMessage reads from its log queue. When the run ends, the remaining messages move into
 * lastMessages and tb is cleared, so polling still drains them. BackupRunning and ErrorMessage
 * report the outcome to the caller.
 */
namespace Seldara.LVDR
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Windows.Forms;
    using Seldara.LVDR.DB;
    using Seldara.LVDR.SocketInterface;
    
    public class BackupManager
    {
        private LVDRManager tm;
        /// <summary>
        /// SetID of the backup group to run, matched against BackupGroups rows in PerformBackup.
        /// </summary>
        private int reqID;
        private BackgroundWorker bwBackupGroup;
        private string backupGroupName = "";
        /// <summary>
        /// Non-null only while DoWork is running a backup; set to null in its finally block.
        /// </summary>
        private LVDRBackup tb;
        /// <summary>
        /// Keeps the log lines moved out of tb's queue when a run ends, so they can still be
        /// fetched after tb is gone.
        /// </summary>
        private Queue<string> lastMessages = new Queue<string>();

        #region  Constructor

        public BackupManager(LVDRManager tm, int reqID)
        {
            this.tm = tm;
            this.reqID = reqID;
            BackupRunning = false;
            ErrorMessage = "";
        }
        #endregion

        #region  Public Methods
        /// <summary>
        /// Dequeues one log line and maps its text prefix to a numeric type, with both errors and
        /// warnings mapped to 2.
        /// </summary>
        public DSClientInterface.LogMessage GetLogMessage()
        {
            DSClientInterface.LogMessage message = new DSClientInterface.LogMessage();
            try
            {
                if (tb == null)
                {
                    // Dequeue on an empty queue throws, and the catch below turns that into an
                    // empty message of type 0, so polling with nothing pending is harmless.
                    message.msg = lastMessages.Dequeue();
                }
                else
                {
                    message.msg = tb.qLogMessages.Dequeue();
                }
                if (message.msg.StartsWith("FATAL ERROR: "))
                {
                    message.type = 1;
                }
                else if (message.msg.StartsWith("ERROR: "))
                {
                    message.type = 2;
                }
                else if (message.msg.StartsWith("WARNING: "))
                {
                    message.type = 2;
                }
                else if (message.msg.StartsWith("SUCCESS"))
                {
                    message.type = 6;
                }
                else if (message.msg.StartsWith("INFO: "))
                {
                    message.type = 3;
                }
                else if (message.msg.StartsWith("PROGRESS: "))
                {
                    message.type = 4;
                }
                else if (message.msg.StartsWith("TASK PROGRESS: "))
                {
                    message.type = 5;
                    // Takes the text between the last colon and the character before the percent
                    // sign, e.g. "TASK PROGRESS: 45 %" gives LastIndexOf(':') 13 and IndexOf('%')
                    // 18, so Substring(14, 3) yields " 45". A line with no '%' gives a negative
                    // length, which throws and falls to the catch.
                    message.msg = message.msg.Substring(message.msg.LastIndexOf(":") + 1, message.msg.IndexOf("%") - message.msg.LastIndexOf(":") - 2);
                    message.msg.Trim();
                }
                else if (message.msg.StartsWith("EXPORTING FILE: "))
                {
                    message.type = 7;
                    message.msg.Substring(message.msg.IndexOf(":") + 2);
                }
                else if (message.msg.StartsWith("EXPORTING VM: "))
                {
                    message.type = 8;
                    message.msg.Substring(message.msg.IndexOf(":") + 2);
                }
                else
                {
                    message.type = 0;
                }
            }
            catch
            {
                message.msg = "";
                message.type = 0;
            }
            return message;
        }
        /// <summary>
        /// Needs a running backup, because tb is null before DoWork creates it and after the run
        /// finishes.
        /// </summary>
        public void StopBackup()
        {
            // STOP the running backup
            tb.CancelAllLVDRJobs(null);
        }
        #endregion

        #region  Public properties
        public bool BackupRunning { get; internal set; }
        public string ErrorMessage { get; internal set; }

        #endregion

        # region Protected Methods
        /// <summary>
        /// Runs on a worker thread started by RunBackupInBackground, so it only reports back
        /// through fields and properties.
        /// </summary>
        protected void bwBackupGroup_DoWork(object sender, DoWorkEventArgs e)
        {
            // Do not access the form's Lvdr.DbData.DataSet BackupGroups table from this method,
            // because this method runs on a thread other than the UI thread.
            try
            {
                tb = new LVDRBackup(backupGroupName);
            }
            catch (Exception ex)
            {
                this.ErrorMessage = ex.ToString();
            }
            // tb stays null when the LVDRBackup constructor throws, since the previous run's
            // finally block reset it.
            if (tb == null)
            {
                ErrorMessage = " Error running a backup!";
                BackupRunning = false;
                return;
            }
            Application.DoEvents();
            try
            {    // run the selected backup group
                // Passing the worker gives the backup a way to report progress, though the
                // ProgressChanged handler does nothing.
                tb.RunBackupAndMail("scheduleRunNow", new Hashtable(), new Hashtable(), bwBackupGroup);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.ToString();
            }
            finally
            {
                BackupRunning = false;
                // Drains the live queue before tb is cleared so no log line is lost to later
                // GetLogMessage calls.
                while (tb.qLogMessages.Count>0)
                {
                    lastMessages.Enqueue(tb.qLogMessages.Dequeue());
                }
                // Replaces any exception text stored above with the backup's own error log.
                ErrorMessage = tb.GetErrorLog();
                if (tb.GetError() && ErrorMessage == "")
                {
                    ErrorMessage = "Unknown error, please check Local DS-VDR log";
                }
                tb = null;
            }
        }
        void bwBackupGroup_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Clearing the worker is what lets RunBackupInBackground accept the next backup.
            bwBackupGroup = null;
        }
        void bwBackupGroup_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }
        protected void RunBackupInBackground()
        {
            // A non-null worker means a run has not yet completed, so only one backup runs at a
            // time.
            if (bwBackupGroup == null)
            {
                bwBackupGroup = new System.ComponentModel.BackgroundWorker();

                //// Set up the Background Worker Events
                bwBackupGroup.DoWork += new System.ComponentModel.DoWorkEventHandler(bwBackupGroup_DoWork);
                bwBackupGroup.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bwBackupGroup_RunWorkerCompleted);
                bwBackupGroup.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(bwBackupGroup_ProgressChanged);
                bwBackupGroup.WorkerReportsProgress = true;
                bwBackupGroup.RunWorkerAsync();
            }
            else
            {// Do not start another manual backup until the running one has completed
                ErrorMessage = "Another backup group is currently processed. You can start a new manual backup when the currently running backup has finished.";
            }
        }
        # endregion

        /// <summary>
        /// Returns as soon as the worker is started, leaving the client to poll BackupRunning,
        /// ErrorMessage and GetLogMessage.
        /// </summary>
        public void PerformBackup()
        {
            // find the name of the backup group based on "reqID"
            foreach (LVDR_DataSet.BackupGroupsRow bgroup in tm.DbData.DataSet.BackupGroups)
            {
                // A row whose fields throw on access is skipped so the search continues with the
                // next group.
                try
                {
                    if (bgroup.SetID == reqID)
                    {
                        backupGroupName = bgroup.Name;
                        break;
                    }
                }
                catch
                {
                    //should not happen to have a field null error
                }
            }
            try
            {
                // An empty name means no row had a SetID equal to reqID, so no worker is started.
                if (this.backupGroupName == "")
                {
                    this.ErrorMessage = "Cannot find backup group";
                    return;
                }
                // === Run backup.  The backup is started in background and this method returns right away,
                // so that the client does not time out and can poll for status instead.
                RunBackupInBackground();
                BackupRunning = true;
            }
            catch (Exception ex)
            {
                this.ErrorMessage = "Error running the backup.";
            }

        }

    }
}
