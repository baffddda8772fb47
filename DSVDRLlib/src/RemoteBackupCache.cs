using System;

namespace Seldara.LVDR
{
    /// <summary>
    /// Served by the running service at tcp://localhost:8085/RemotingServer; a client copies the
    /// service's manager, with its loaded inventories, from Data (LVDRManager.CreateLocalInstanceFromRemote).
    /// </summary>
    public class RemoteBackupCache : MarshalByRefObject
    {
        public LVDRManager Data
        {
            get { return LVDRManager.GetInstance(); }
        }
    }
}
