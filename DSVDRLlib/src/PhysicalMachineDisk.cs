using System;

namespace Seldara.LVDR
{
    /// <summary>A drive of a physical machine as WMI reports it, tied to the machine's id.</summary>
    [Serializable]
    public class PhysicalMachineDisk
    {
        public PhysicalMachineDisk(VirtualMachine machine, string drive, long sizeBytes, long freeBytes)
        {
            PhysicalMachineIdent = machine.Value;
            Drive = drive;
            CapacityInB = sizeBytes;
            UsedInB = sizeBytes - freeBytes;
        }

        public string PhysicalMachineIdent { get; }
        public string Drive { get; }
        public long CapacityInB { get; }
        public long UsedInB { get; }
    }
}
