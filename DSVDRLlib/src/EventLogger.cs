/*
 * Keeps a run's log as an in-memory DataTable with one row per message, each tagged with a type
 * code, a time and the VM it concerns. Add is the single entry point: the helper methods route
 * through it. It drops unknown types and repeated header or init rows, and copies warnings and
 * errors to the Windows event log. CleanFailedPreviousOutput and SetToInfo later rewrite a VM's
 * rows in place. SEARCHSTRING_DISPLAYDETAILSVM builds the filter used to pull a VM's detail rows
 * back out. Add never lets an exception escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Diagnostics;

namespace Seldara.LVDR
{
    [Serializable()]
    public class EventLogger
    {
        /// <summary>
        /// Holds every logged row. Log hands out this same table, so outside code sees the rows and
        /// can change them directly.
        /// </summary>
        protected DataTable dt;
        /// <summary>
        /// Type codes stored in the type column. DISABLED and DISPLAYDETAIL share the value 6, so a
        /// stored row cannot tell them apart, and SEARCHSTRING_DISPLAYDETAILSVM matches both.
        /// </summary>
        public const int SUCCESS = 0;
        public const int INFO = 1;
        public const int ERROR = 2;
        public const int WARNING = 5;
        public const int DISABLED = 6;
        public const int DISPLAYDETAIL = 6;
        public const int DISPLAYDETAILSTART = 8;
        public const int INITINFO = 9;
        public const int FATALERROR = 7;
        /// <summary>
        /// SOURCE_SYS_ERR, SOURCE_COM_ERR and FATALERROR are not in the list Add accepts, so
        /// passing them to Add stores nothing. FATALERROR rows come only from Add's own catch
        /// block.
        /// </summary>
        public const int SOURCE_SYS_ERR = 3;
        public const int SOURCE_COM_ERR = 4;
        /// <summary>
        /// Column names. The filter strings built in Add and SEARCHSTRING_DISPLAYDETAILSVM spell
        /// out 'virtualmachine' and 'type' literally, so these must match them.
        /// </summary>
        public const string colDate = "datetime";
        public const string colMsg = "message";
        public const string colVal = "value";
        public const string colTpe = "type";
        public const string colVM = "virtualmachine";

        /// <summary>
        /// Defines the five columns once; every method below indexes rows by these names.
        /// </summary>
        public EventLogger()
        {
            dt = new DataTable();
            _ = dt.Columns.Add(colDate, Type.GetType("System.DateTime"));
            _ = dt.Columns.Add(colTpe, Type.GetType("System.Int32"));
            _ = dt.Columns.Add(colMsg, Type.GetType("System.String"));
            _ = dt.Columns.Add(colVal, Type.GetType("System.String"));
            _ = dt.Columns.Add(colVM, Type.GetType("System.String"));
        }

        // Add a row that specifies the start of a new VM's output on the detailed tab
        public void AddDisplayStart(VirtualMachine v, List<HostSystem> hostList)
        {
            try
            {
                HostSystem host = null;
                try
                {
                    // Matches the host id against the VM's runtime host reference value; any
                    // failure in the lookup leaves host null.
                    host = hostList.Find(s => s.Id == v.Runtime.host.Value);
                }
                catch { }

                // If no host matched, host.Name throws, and the outer catch writes the
                // Invalid/Inaccessible line instead, without a value. Add also drops this header
                // if the VM already has one.
                this.Add(v, EventLogger.DISPLAYDETAILSTART, "\r\n\r\nVirtual Machine:\t" + v.Name + "\r\n- - - - - - - - - - - - - - - - - - - - - - - - -\r\n\r\n\tCurrent Host: " + host.Name + " (" + host.Config.product.fullName + ", " + host.Runtime.connectionState.ToString() + ", " + host.Runtime.powerState.ToString() + ")",v.Name);
             }
            catch
            {
                this.Add(v, EventLogger.DISPLAYDETAILSTART, "\r\n\r\nVirtual Machine:\t" + v.Name + "\r\n- - - - - - - - - - - - - - - - - - - - - - - - -\r\n\r\n\tCurrent Host: Invalid/Inaccessible");
             }
        }

        public void AddDisplayStartForPhysicalMachine(VirtualMachine v)
        {
            try
            {
                // Unlike AddDisplayStart, the value column gets v.Value, not the name. Any
                // exception is swallowed, so nothing is logged.
                this.Add(v, EventLogger.DISPLAYDETAILSTART, "\r\n\r\nPhysical Machine:\t" + v.Name + "\r\n- - - - - - - - - - - - - - - - - - - - - - - - -\r\n",v.Value);
            }
            catch { }
        }

        public bool IsPhysicalRow(DataRow eventLoggerRow)
        {
            if(eventLoggerRow == null)
            {
                return false;
            }
            try
            {
                // A row counts as physical when its VM column starts with 'phyMa'. An empty column
                // gives false, and a lookup that throws is treated as not physical.
                if (eventLoggerRow[EventLogger.colVM].ToString().IndexOf("phyMa") == 0)
                {
                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Stores a row only when the message is non-empty, v is set and type is one of the
        /// accepted codes. Otherwise it returns silently.
        /// </summary>
        public void Add(VirtualMachine v, int type, string message, string value)
        {
            try
            {
                if (!string.IsNullOrEmpty(message) && v!=null)
                {
                    if (type == EventLogger.SUCCESS || type == EventLogger.INFO || type == EventLogger.ERROR || type == EventLogger.DISPLAYDETAIL || type == EventLogger.DISPLAYDETAILSTART || type == EventLogger.WARNING || type == EventLogger.DISABLED || type == EventLogger.INITINFO)
                    {
                        // INITINFO and DISPLAYDETAILSTART are kept to one row per VM. If the table
                        // already holds a row of that type for v.Value, the call returns without
                        // adding, so a second AddInit for the same VM is dropped.
                        if(type== EventLogger.INITINFO)
                        {
                            var selectStr = "virtualmachine='" + v.Value + "'";

                            foreach (var row in dt.Select(selectStr))
                            {
                                if (Int32.Parse(row[EventLogger.colTpe].ToString()) == EventLogger.INITINFO)
                                {
                                    return;
                                }
                            }
                        }
                        if (type == EventLogger.DISPLAYDETAILSTART)
                        {
                            var selectStr = "virtualmachine='" + v.Value + "'";

                            foreach (var row in dt.Select(selectStr))
                            {
                                if (Int32.Parse(row[EventLogger.colTpe].ToString()) == EventLogger.DISPLAYDETAILSTART)
                                {
                                    return;
                                }
                            }
                        }
                        if (type == EventLogger.INITINFO)
                        {
                            var selectStr = "virtualmachine='" + v.Value + "'";

                            foreach (var row in dt.Select(selectStr))
                            {
                                if (Int32.Parse(row[EventLogger.colTpe].ToString()) == EventLogger.INITINFO)
                                {
                                    return;
                                }
                            }
                        }
                        // The row is added before the event log write, so a failure there still
                        // leaves the row in the table.
                        DataRow row2 = dt.NewRow();

                        row2[colVM] = v.Value;
                        row2[colDate] = DateTime.Now;
                        row2[colTpe] = type;
                        row2[colMsg] = message;
                        row2[colVal] = value;

                        dt.Rows.Add(row2);

                        // Warnings and errors also go to the Windows event log under source 'Local
                        // DS-VDR' with event ID 77. Any failure in that write is ignored.
                        if (type == EventLogger.WARNING)
                        {
                            try
                            {
                                if (v != null)
                                {
                                    System.Diagnostics.EventLog.WriteEntry("Local DS-VDR", message + "\r\nVM: " + v.Name, System.Diagnostics.EventLogEntryType.Warning, 77);
                                }
                                else
                                {
                                    System.Diagnostics.EventLog.WriteEntry("Local DS-VDR", message, System.Diagnostics.EventLogEntryType.Warning, 77);
                                }
                            }
                            catch { }
                        }

                        if (type == EventLogger.ERROR)
                        {
                            try
                            {
                                if (v != null)
                                {
                                    System.Diagnostics.EventLog.WriteEntry("Local DS-VDR", message + "\r\nVM: " + v.Name, System.Diagnostics.EventLogEntryType.Error, 77);
                                }
                                else
                                {
                                    System.Diagnostics.EventLog.WriteEntry("Local DS-VDR", message, System.Diagnostics.EventLogEntryType.Error, 77);
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                try
                {
                    // Records the failure itself as a FATALERROR row with no VM value. The VM
                    // column is empty, so it never equals a VM's value, and
                    // CleanFailedPreviousOutput leaves such rows in place.
                    DataRow row3 = dt.NewRow();

                    row3[colDate] = DateTime.Now;
                    row3[colTpe] = EventLogger.FATALERROR;
                    row3[colMsg] = "Error logging to EventLogger: " + e.ToString();
                    dt.Rows.Add(row3);
                }
                catch { }
            }
        }

        /// <summary>
        /// Logs 'init' with the VM name as the value. Add keeps only the first such row per VM.
        /// </summary>
        public void AddInit(VirtualMachine v)
        {
            this.Add(v, EventLogger.INITINFO, "init", v.Name);
        }


        public void AddError(VirtualMachine v, string message)
        {
            this.Add(v, EventLogger.ERROR, message, "");
        }

        public void Add(VirtualMachine v, int type, string message)
        {
            this.Add(v, type, message, "");
        }


        public DataTable Log
        {
            get
            {
                return dt;
            }
        }

        /// <summary>
        /// Removes this VM's earlier rows so a new run starts with fresh output; INITINFO and
        /// FATALERROR rows stay. Select() returns a snapshot array, so rows can be marked deleted
        /// inside the loop. AcceptChanges then removes them from the table for good.
        /// </summary>
        public void CleanFailedPreviousOutput(VirtualMachine v)
        {
            if (v == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(v.Value))
            {
                return;
            }
            foreach (DataRow row in dt.Select())
            {
                if (row.RowState != DataRowState.Deleted)
                {
                    if (row[EventLogger.colVM] != null)
                    {
                        if (row[EventLogger.colVM].ToString() != v.Value)
                        {
                            continue;
                        }

                        if (row[EventLogger.colTpe] != null)
                        {
                            if (Int32.Parse(row[EventLogger.colTpe].ToString()) == EventLogger.SUCCESS || Int32.Parse(row[EventLogger.colTpe].ToString()) == EventLogger.INFO || Int32.Parse(row[EventLogger.colTpe].ToString()) == EventLogger.ERROR || Int32.Parse(row[EventLogger.colTpe].ToString()) == EventLogger.DISPLAYDETAIL || Int32.Parse(row[EventLogger.colTpe].ToString()) == EventLogger.DISPLAYDETAILSTART || Int32.Parse(row[EventLogger.colTpe].ToString()) == EventLogger.WARNING || Int32.Parse(row[EventLogger.colTpe].ToString()) == EventLogger.DISABLED)
                            {
                                row.Delete();
                            }
                        }
                    }
                }
            }
            dt.AcceptChanges();
        }

        /// <summary>
        /// Changes this VM's ERROR or WARNING rows to INFO when their message contains the text,
        /// ignoring case. Any other type, a text shorter than four characters or a VM without a
        /// value does nothing. For example, WARNING with 'lock' turns 'Disk locked by host' into an
        /// INFO row. Entries already written to the Windows event log are not changed.
        /// </summary>
        public void SetToInfo(VirtualMachine v, int type, string msgTxtContains)
        {
            if(type==EventLogger.ERROR || type== EventLogger.WARNING)
            {
                if(string.IsNullOrEmpty(msgTxtContains) || msgTxtContains.Length<4)
                {
                    return;
                }
                if(v==null)
                {
                    return;
                }
                if (string.IsNullOrEmpty(v.Value))
                {
                    return;
                }
                foreach (DataRow row in dt.Select())
                {
                    if (row.RowState != DataRowState.Deleted)
                    {
                        if (row[EventLogger.colVM] != null)
                        {
                            if (row[EventLogger.colVM].ToString() != v.Value)
                            {
                                continue;
                            }

                            if (row[EventLogger.colTpe] != null)
                            {
                                if (Int32.Parse(row[EventLogger.colTpe].ToString()) == type)
                                {
                                    if(row[EventLogger.colMsg].ToString().ToLower().Contains(msgTxtContains.ToLower()))
                                    {
                                        row[EventLogger.colTpe] = EventLogger.INFO;
                                    }
                                }
                            }
                        }
                    }
                }
                dt.AcceptChanges();
            }
        }
        /// <summary>
        /// Builds a DataTable.Select filter: 'vm-12' gives "type = 6 AND virtualmachine ='vm-12'".
        /// Null or empty input returns null.
        /// </summary>
        public static string SEARCHSTRING_DISPLAYDETAILSVM(string VMvalue)
        {
            if(string.IsNullOrEmpty(VMvalue))
            {
                return null;
            }
            return "type = " + EventLogger.DISPLAYDETAIL + " AND "+ EventLogger.colVM + " ='" + VMvalue+"'";
        }
    }
}
