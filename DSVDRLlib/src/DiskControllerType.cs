

/*
 * Names disk controller kinds; Unknown, being zero, is the default value.
 */
#pragma warning disable 0436
#pragma warning disable 0414
namespace Seldara.LVDR
{
    public enum DiskControllerType
    {
        Unknown,
        IDE,
        SCSI,
        SATA
    }
}
