using System;

namespace Seldara.LVDR
{
    /// <summary>A disk controller of a VM: its device key, bus number and kind.</summary>
    [Serializable]
    public class ScsiController
    {
        readonly DiskControllerType type;

        public ScsiController(int key, int busNumber, bool sharedBus, DiskControllerType type)
        {
            Key = key;
            BusNumber = busNumber;
            this.type = type;
        }

        public int Key { get; }
        public int BusNumber { get; }
        public bool IsIde => type == DiskControllerType.IDE;
        public bool IsSATA => type == DiskControllerType.SATA;
        public bool IsSCSI => type == DiskControllerType.SCSI;
    }
}
