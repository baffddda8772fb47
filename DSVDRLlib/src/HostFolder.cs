/*
 * Passes its id to the VmFolder constructor and adds nothing else.
 */
using System;

namespace Seldara.LVDR
{
    [Serializable()]
    public class HostFolder : VmFolder
    {
        public HostFolder(string id)
            : base(id)
        {

        }
    }
}
