using System;
using System.Collections;
using System.Collections.Generic;

namespace Seldara.LVDR
{
    /// <summary>
    /// One backup group and the names of the disks in it; VirtualMachine keeps an original list and
    /// a modified list of these.
    /// </summary>
    [Serializable]
    public class VmHierarchy : System.ICloneable
    {
        private string _backupGroup;
        private ArrayList _disks;

        public VmHierarchy()
        {
            _backupGroup = string.Empty;
            _disks = new ArrayList();
        }

        public VmHierarchy(string backupGroup)
        {
            _backupGroup = backupGroup;
            _disks = new ArrayList();
        }

        public VmHierarchy(string backupGroup, ArrayList disks)
        {
            _backupGroup = backupGroup;
            // The list passed in is kept as is, not copied, so the caller and this group share it.
            _disks = disks;
        }

        /// <summary>
        /// Copy constructor used by Clone; the disk list is a shallow copy, so both groups hold the
        /// same name strings.
        /// </summary>
        protected VmHierarchy(VmHierarchy another)
        {
            ArrayList disks = null;
            
            try 
            {
                // When the source has no disk list, the exception is swallowed and the copy also
                // has a null list.
                disks = (ArrayList)another.Disks.Clone();                
            }
            catch{} // cloned array will be null if source array is null
           
            _disks = disks;
            _backupGroup = another.BackupGroup;
        }

        /// <summary>
        /// List of disks, as a list of strings.
        /// </summary>
        public ArrayList Disks
        {
            get { return _disks; }
            set { _disks = value; }
        }

        /// <summary>
        /// Gets or Sets a name of Backup Group
        /// </summary>
        /// <returns>string</returns>
        public string BackupGroup
        {
            get { return _backupGroup; }
            set { _backupGroup = value; }
        }

        /// <summary>
        /// Adds Disk to a backup group.
        /// </summary>
        /// <param name="name">name of a disk</param>
        public void AddDisk(string name)
        {
            // Duplicates are allowed; adding the same name twice stores it twice.
            _disks.Add(name);
        }

        /// <summary>
        /// Removes a VDisk from a backup group
        /// </summary>
        /// <param name="name">name of a disk</param>
        public void RemoveDisk(string name)
        {
            // Removes only the first match; a missing name is ignored.
            _disks.Remove(name);
        }

        /// <summary>
        /// Removes a VDisk from a backup group. If disk not exist, exception is thrown.
        /// </summary>
        /// <param name="index">index of a disk</param>
        public void RemoveDisk(int index)
        {
            // An index outside the list throws ArgumentOutOfRangeException.
            _disks.RemoveAt(index);
        }

        public object Clone()
        {
            return new VmHierarchy(this);
        }
    }

}
