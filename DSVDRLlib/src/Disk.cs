/*
 * Holds what the backup code knows about one virtual disk of a machine. It stores the disk's
 * device key, unit number, SCSI controller, backing files and capacity. It also stores the state
 * of an incremental run: delta file names, current and previous change IDs, change area info,
 * start and end times and the amount transferred. The properties pass straight through to their
 * fields with no checks. The constructor sets the device identity, callers fill in the remaining
 * fields later, and PrintStats turns the whole state into a text block for logs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.Specialized;

using Vim25Api;

using System.Collections;

namespace Seldara.LVDR
{
    public class Disk
    {
        /// <summary>
        /// Stays -1 only until the constructor assigns the index it is given.
        /// </summary>
        public int DiskNodeIndexVmsd = -1;
        public int Key;
        public int UnitNumber;
        /// <summary>
        /// PathWithoutFilename reads only the first entry, while PrintStats lists every entry and
        /// skips the list when it is null.
        /// </summary>
        public StringCollection DiskFiles;
        public ScsiController Controller;
        public string OriginalDiskmode = String.Empty;
        public string Label = String.Empty;
        public string Summary = String.Empty;
        public VirtualDeviceBackingInfo Backing;
        public long CapacityInKB;
        public bool Disabled;
        DateTime incBstart;
        DateTime incBend;
        /// <summary>
        /// Created empty by the constructor, so callers can add entries without a null check.
        /// </summary>
        public System.Collections.Hashtable htKnownDeltaFileNames = null;
        private ulong changesTransferredInKb = 0;
        public string oldestFile = null;
        public string NextGenerationFileValid = null;
        public string latestFile = null;
        public string protectionFile = null;
        public string tmpSnapFile = null; // the temp delta file created with PrepareBackup for incremental (QueryChangedDiskAreas)
        public string currentChangeId = null;
        public string previousChangeId = null;
        public string baseFileSource = null;//clone source base file
        public string baseFileTarget = null;//clone target base file
        protected DiskChangeInfo changes=null;
        /// <summary>
        /// Starts empty and is kept apart from the single Changes value; nothing here keeps the two
        /// in step.
        /// </summary>
        public List<DiskChangeInfo> changesL = new List<DiskChangeInfo>();
        
        public ulong ChangesTransferredInKb
        {
            get
            {
                return this.changesTransferredInKb;
            }
            set
            {
                this.changesTransferredInKb = value;
            }
        }

        public DiskChangeInfo Changes
        {
            get
            {
                return changes;
            }
            set
            {
                changes = value;
            }
        }

        /// <summary>
        /// Copies each argument into its field and creates the delta file table. OriginalDiskmode,
        /// Disabled, the change IDs and the delta file name fields keep their defaults. capacity is
        /// stored as CapacityInKB unchanged, so it must already be in KB.
        /// </summary>
        public Disk(string label, int index, int key, int unitNumber, ScsiController controller, StringCollection diskFiles, VirtualDeviceBackingInfo backingInfo, string summary, long capacity)
        {
            this.Label = label;
            this.DiskNodeIndexVmsd = index;
            this.Key = key;
            this.Controller = controller;
            this.UnitNumber = unitNumber;
            this.DiskFiles = diskFiles;
            this.Backing = backingInfo;
            this.Summary = summary;
            this.CapacityInKB = capacity;
            this.htKnownDeltaFileNames = new Hashtable();
        }
        public DateTime IncBStart
        {
            get
            {
                return incBstart;
            }
            set
            {
                incBstart = value;
            }
        }
        public DateTime IncBEnd
        {
            get
            {
                return incBend;
            }
            set
            {
                incBend = value;
            }
        }
        /// <summary>
        /// Cuts the first disk file at its last '/', so '[ds1] vm1/vm1.vmdk' gives '[ds1] vm1'.
        /// DiskFiles must hold at least one entry. A path without '/' makes LastIndexOf return -1,
        /// and Substring then throws.
        /// </summary>
        public String PathWithoutFilename()
        {
            return DiskFiles[0].Substring(0, DiskFiles[0].LastIndexOf("/"));
        }

        /// <summary>
        /// Builds a CRLF-separated text block for logs. Null fields print as empty text, and
        /// Backing prints through its own ToString. The controller line is left out when there is
        /// no controller.
        /// </summary>
        public string PrintStats()
        {
            StringBuilder retVal = new StringBuilder();

            retVal.Append("\r\nDisk stats\r\n\r\n");
            retVal.Append("\r\nIndex: " + DiskNodeIndexVmsd);
            retVal.Append("\r\nKey: " + Key);
            retVal.Append("\r\nUnitNumber: " + UnitNumber);
            retVal.Append("\r\nDiskFiles:");

            if (DiskFiles != null)
            {
                foreach (string path in DiskFiles)
                {
                    retVal.Append("\r\n" + path);
                }
            }

            if (Controller != null)
            {
                retVal.Append("\r\nController: " + Controller.BusNumber + " " + Controller.Key);
            }

            retVal.Append("\r\nBacking: " + Backing);
            retVal.Append("\r\nOrig Disk Mode: " + OriginalDiskmode);
            retVal.Append("\r\nLabel: " + Label);
            retVal.Append("\r\nSummary: " + Summary);
            retVal.Append("\r\nCapacity (kB): " + CapacityInKB);
            retVal.Append("\r\nTemp delta: " + this.tmpSnapFile);
            retVal.Append("\r\nLatest generation delta: " + this.latestFile);
            retVal.Append("\r\nLocal DS-VDR protection delta: " + this.protectionFile);
            retVal.Append("\r\nOldest delta file: " + this.oldestFile);
            retVal.Append("\r\nCurrent changeId: " + this.currentChangeId);
            retVal.Append("\r\nPrevious changeId: " + this.previousChangeId);
            retVal.Append("\r\nSource base file: " + this.baseFileSource);
            retVal.Append("\r\nTarget base file: " + this.baseFileTarget);

            return retVal.ToString();
        }
    }
}
