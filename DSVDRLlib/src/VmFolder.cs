using System;
using Vim25Api;

namespace Seldara.LVDR
{
    /// <summary>
    /// Summary description for VmFolder
    /// </summary>
    [Serializable]
    public class VmFolder
    {
        /// <summary>
        /// The id is set only in the constructor and has no setter.
        /// </summary>
        protected string _id;
        protected string _name;
        protected ManagedObjectReference _parent;
        protected ManagedObjectReference[] _children;

        public VmFolder(string id)
        {
            _id = id;
        }

        /// <summary>
        /// The parent folder in the inventory tree
        /// </summary>
        public ManagedObjectReference Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        /// <summary>
        /// The name of this vm folder
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// The id of this vm folder, must be unique
        /// </summary>
        public string Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Builds a Folder reference from the id alone; nothing checks that the folder exists.
        /// </summary>
        public static ManagedObjectReference GetMOref(string VmFolderId)
        {
            return new ManagedObjectReference { type = "Folder", Value = VmFolderId };
        }

        /// <summary>
        /// Stays null until set; no empty array is created by default.
        /// </summary>
        public ManagedObjectReference[] Children
        {
            get { return _children; }
            set { _children = value; }
        }
    }
}
