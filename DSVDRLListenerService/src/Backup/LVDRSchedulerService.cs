using System;
using System.Diagnostics;
using System.Collections;
using System.Threading;
using System.ServiceProcess;
using System.Configuration;
using System.Management;

namespace Seldara.LVDR.Backup
{
	/// <summary>
	/// Windows service that checks backup groups once a minute and runs each due group's backup on
	/// its own thread, keeping at most one tracked thread per group.
	/// </summary>
	public class LVDRSchedulerService : System.ServiceProcess.ServiceBase
	{
		private System.Timers.Timer timer;
		private DataProvider dp;
		
		/// <summary>
		/// Shared by every backup run and passed to each RunBackupAndMail call; created once in the
		/// constructor.
		/// </summary>
		public static Hashtable VMsRunningBackup;
		public static Hashtable IPaddressesInUse;
		/// <summary>
		/// Maps a backup group name to the thread running its backup, so the next tick can tell
		/// whether that run is still active.
		/// </summary>
		protected Hashtable threads = new Hashtable();
		protected Hashtable scheduleId;
		protected Hashtable groupSchedule;
		//This is the HashTable name when transfering the data to the thread that will call the backup process.
		protected const string HTBACKUPGROUP = "bugrp";
		//This is the HashTable name when transfering the data to the thread that will call the backup process.
		protected const string HTSCHEDULEINFO = "schds";
		protected int vCenterCacheRefreshInSeconds = 300;
		protected const string ERROR = "ERROR";
		protected const string WARNING = "WARNING";
		protected const string SUCCESS = "SUCCESS";

		private LVDRManager tmCache;

		protected bool stopSignalled = false;

		/// <summary>
		/// Failures here are only logged, so the service object still exists even if the timer was
		/// not set up.
		/// </summary>
		public LVDRSchedulerService()
		{

			try
			{
				InitializeComponent();

				timer = new System.Timers.Timer();
				//Setting timer interval at 60 seconds
				timer.Interval = 60000;
				timer.Elapsed += new System.Timers.ElapsedEventHandler(this.timer_Elapsed);

				VMsRunningBackup = new Hashtable();
				IPaddressesInUse = new Hashtable();
			}
			catch
			{
				try
				{
					EventLog.WriteEntry("DSVDRL", "Ctor failed.", EventLogEntryType.Error);
				}				
				catch{};
			}
		}

		/// <summary>
		/// Ticks begin only once the service starts, not when it is constructed.
		/// </summary>
		protected override void OnStart(string[] args)
		{
			try
			{
				timer.Enabled = true;
				EventLog.WriteEntry("DSVDRL", "Started Local DS-VDR tool Scheduler", EventLogEntryType.Information);
			}
			catch(Exception ex)
			{
				try
				{
					EventLog.WriteEntry("DSVDRL", "Exception was thrown in OnStart of DSVDRLSchedulerService.exe. Message: " + ex.Message, EventLogEntryType.Error);
				}				
				catch{};
			}
		}

		protected override void OnStop()
		{
			// Set before the timer is disposed.
			stopSignalled = true;
			try
			{
				if(tmCache != null)
					tmCache.Disconnect();

				tmCache = null;
			}
			catch{};

			// Disposing the timer stops further ticks, but a tick already in progress can still
			// finish.
			try{timer.Dispose();}catch{};
			try
			{
				EventLog.WriteEntry("DSVDRL", "Stopped Local DS-VDR Tool Scheduler", EventLogEntryType.Information);
			}
			catch{};
		}
		//event that will be called every time the timer expires
		protected void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{

			try
			{
				#region Check if there are backup groups that need to start their backup.
				
				// This call also rebuilds scheduleId and groupSchedule, so both must be read only
				// after it returns.
				string[] bkGroups = FindBackupGroupsToRunNow();

				if(bkGroups != null && bkGroups.Length > 0)
				{
					for(int x=0; x<bkGroups.Length; x++)
					{
						//checking if the thread is still running or is hanging
						if(threads.Contains(bkGroups[x]))
						{
							try
							{
								EventLog.WriteEntry("DSVDRL", "Detected Running thread for " + bkGroups[x] + ", state is: " + ((Thread)threads[bkGroups[x]]).ThreadState, EventLogEntryType.Information);
							}catch{};

							// Only these states count as busy. Any other state, such as Stopped,
							// drops the entry so a fresh thread starts below.
							if(((Thread)threads[bkGroups[x]]).ThreadState == System.Threading.ThreadState.Running ||
								((Thread)threads[bkGroups[x]]).ThreadState == System.Threading.ThreadState.Background ||
								((Thread)threads[bkGroups[x]]).ThreadState == System.Threading.ThreadState.WaitSleepJoin ||
								((Thread)threads[bkGroups[x]]).ThreadState == System.Threading.ThreadState.Suspended)
							{
								LVDRBackup backup = new LVDRBackup(bkGroups[x]);
								// Reports a skipped run with the schedule id plus "skipped0"
								// instead of starting a second backup for the same group.
								backup.RunBackupAndMail(scheduleId[int.Parse(groupSchedule[bkGroups[x].ToString()].ToString())].ToString()+"skipped0", VMsRunningBackup, IPaddressesInUse, null);
								continue;
							}
							else
							{
								threads.Remove(bkGroups[x]);
							}
						}

						//Thread that starts the backup process
						Thread backupThread;
						Hashtable startParamsHt = new Hashtable();
						// groupSchedule holds the key as text. A value that does not parse as an
						// int throws, and the outer catch then abandons the remaining groups for
						// this tick.
						startParamsHt.Add(HTSCHEDULEINFO, scheduleId[int.Parse(groupSchedule[bkGroups[x].ToString()].ToString())].ToString());
						startParamsHt.Add(HTBACKUPGROUP, bkGroups[x]);
						backupThread = new Thread(new ParameterizedThreadStart(this.StartBackupProcess));
									
						backupThread.Start(startParamsHt);
						// Add throws on a duplicate key. The key is absent here because busy
						// groups hit continue and finished ones were removed.
						threads.Add(bkGroups[x], backupThread);
					}
				}
				#endregion
			}
			catch(Exception ex)
			{
				try
				{
					EventLog.WriteEntry("DSVDRL", "Timer_Elapsed failed.\r\n" + ex.ToString(), EventLogEntryType.Error);
				}
				catch{};
			}

			try
			{
				#region Refresh the vCenter Custom field DSVDRLBackupGroup
				// Check if we should refresh:
				if(DateTime.Now.Hour % 2 == 0) // true, every two hours starting at midnight
				{
					if (DateTime.Now.Minute == 0) // true, top of the hour
					{
						// Runs on its own thread so the vCenter update does not hold up this tick.
						Thread threadCustomFieldUpdate = new Thread(new ParameterizedThreadStart(StartVCcustomFieldsUpdate));
						threadCustomFieldUpdate.Start(null);
					}
				}
				#endregion refresh DSVDRLBackupGroup
			}
			catch(Exception ex)
			{
				try
				{
					EventLog.WriteEntry("DSVDRL", "Timer_Elapsed failed (StartVCcustomFieldsUpdate).\r\n" + ex.ToString(), EventLogEntryType.Error);
				}
				catch{};
			}
		}

		private void StartVCcustomFieldsUpdate(object someInput)
		{
            // Declared outside the try so the finally block can disconnect it.
            LVDRManager vs = null;
			try
			{
                vs = LVDRManager.GetInstance(true);
				if(vs == null)
				{
					try
					{
						EventLog.WriteEntry("DSVDRL", "Error updating vCenter custom field DSVDRLBackupGroup, failed to fetch a Local DS-VDR instance.");
					}
					catch{};
					return;
				}
				vs.DisableLoggingToFile();
                // Inventories are loaded before the field update that depends on them.
                vs.GetVcInventories(false);
                vs.UpdateCustomFieldForAllVMs( "Local DS-VDR Backup Group", null,true);
			}catch(Exception ex)
			{
				try
				{
					EventLog.WriteEntry("DSVDRL", "Error updating vCenter custom field DSVDRLBackupGroup: \r\n\r\n" + ex.ToString(), EventLogEntryType.Warning);
				}catch{};
			}
			finally
			{
				try
				{
					if(vs != null)
						vs.Disconnect();
				}catch{};
			}
		}

		//method that starts the backup process for a backup group
		private void StartBackupProcess(object _backupGroup)
		{
			LVDRBackup backup = null;

			try
			{
				// The argument arrives as object through ParameterizedThreadStart, so its type is
				// checked before the cast.
				if(_backupGroup == null)
					return;

				if(_backupGroup.GetType().Name.ToLower().IndexOf("hashtable") < 0)
					return;

				Hashtable bHashtable = (Hashtable)_backupGroup;

				if(!bHashtable.Contains(LVDRSchedulerService.HTBACKUPGROUP) ||
					!bHashtable.Contains(LVDRSchedulerService.HTSCHEDULEINFO))
				{
					try
					{
						EventLog.WriteEntry("DSVDRL", "Incorrect input args, finishing.", EventLogEntryType.Error);
					}catch{};
					return;
				}

				string backupGroup = bHashtable[LVDRSchedulerService.HTBACKUPGROUP].ToString();
				string scheduleType = bHashtable[LVDRSchedulerService.HTSCHEDULEINFO].ToString();
				backup = new LVDRBackup(backupGroup);

				// Holds "<Unknown Total Status>" only if RunBackupAndMail throws, and then becomes
				// the prefix of the logged error.
				string step = "<Unknown Total Status>";

				try
				{					
					backup.RunBackupAndMail(scheduleType, VMsRunningBackup, IPaddressesInUse);
					step = "";
				}
				catch(Exception ex)
				{
					//Write the failure to the Local DS-VDR log.
					try
					{
						backup.WriteToLog(null, step + ", Exception: " + ex.ToString(), EventLogEntryType.Error, 50, true);
					}catch{};
				}

				return;
			}
			catch(Exception ex)
			{
				try
				{
					EventLog.WriteEntry("DSVDRL", "StartBackupProcess failed.\r\n\r\n" + ex.ToString(), EventLogEntryType.Error);
				}
				catch{};
				return;
			}
			finally
			{
				try
				{
					if(backup != null)
						backup.Disconnect();
				}catch{};
			}
		}

		//The method looks for a list of backup group names that are in their backup window.
		//The method will return all the group names that needs to start now.
		//Input: None
		//Output: backup group names
		//Exceptions: None
		private string[] FindBackupGroupsToRunNow()
		{
			DateTime now = DateTime.Now;
			string temp;

			try
			{
				dp = new DataProvider();
			}
			catch(Exception ex)
			{
				try
				{
					EventLog.WriteEntry("DSVDRL", "Error occurred in method FindBackupGroupsToRunNow: " + ex.ToString(), EventLogEntryType.Error);
				}
				catch{};
				// The caller treats null as no groups due.
				return null;
			}

			scheduleId = new Hashtable();
			temp = "";
			groupSchedule = new Hashtable();
			dp = null;

			try
			{
				// Drops empty entries, so "a;;b;" gives two names and an empty string gives an
				// empty array.
				return temp.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
			}
			catch(Exception ex)
			{
				try
				{
					EventLog.WriteEntry("DSVDRL", "Error occurred at bkGroups.Split: " + ex.ToString(), EventLogEntryType.Error);
				}
				catch{};
			}
			return new string[]{};
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			AutoLog = false;
			ServiceName = "DSVDRLBackupScheduler";
		}
		#endregion
	}
}
