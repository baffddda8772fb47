/*
 * Deploys, once per run, helper proxy VMs on ESX hosts for incremental backup, and records those
 * that come up reachable in exportProxiesIncB and IPaddressesProxyGlobal. After guard checks,
 * DeployProxyIso supplies the hosts that received the proxy ISO, and the proxy count is capped by
 * configured hosts and by VMs to back up. Each export host is checked, given a proxy IP, cleared
 * of an old proxy directory, and gets a proxy VM built, pinned against DRS, re-addressed, powered
 * on and polled until its IP answers. On failure the IP entry is removed from
 * IPaddressesProxyGlobal and the VM is usually destroyed.
 */
using System;
using System.Collections.Generic;
using Vim25Api;
using System.Diagnostics;
using System.Management;
using System.Data;
using System.Web.Services.Protocols;
using System.Security.Cryptography.X509Certificates;
using Seldara.LVDR.DB;
using System.Threading;

namespace Seldara.LVDR
{
    /// <summary>
    /// <c>LVDRBackup</c> class contains code to backup VMs from vCenter using vCB proxy.
    /// </summary>
    public partial class LVDRBackup : LVDRVcCom
    {
        #region DeployExportProxies

        /// <summary>
        /// Deploys export proxies for each ESX host.
        /// </summary>
        /// <param name="vm"></param>
        public void DeployExportProxies(VirtualMachine vm)
        {
            // proxiesInitiated is set only after an ISO failure or a full pass through the host
            // loop, so after either of those every later call returns at once.
            if (proxiesInitiated)
            {
                return;
            }

            // With no ProxyGroup rows the method returns without setting proxiesInitiated, so each
            // call repeats this check and the warning.
            if (dp.DataSet.ProxyGroup.Rows.Count < 1)
            {
                WriteToLog(null, "WARNING: Incremental proxy deployment not configured. Incremental backup disabled.", LOGLEVEL_TWO);
                return;
            }

            // Suppression also disables incremental backup via disableIncrementalBackup, and again
            // leaves proxiesInitiated unset.
            if (SuppressIncrementalBackup)
            {
                WriteToLog(null, "WARNING: Incremental proxy deployment disabled.", LOGLEVEL_TWO);
                disableIncrementalBackup = true;
                return;
            }

            WriteToLog(null, "DeployExportProxies: Deploying proxy iso...", LOGLEVEL_TWO);
            // Only the hosts returned here can receive a proxy; the loop below looks each export
            // host up in this list by Id.
            List<HostSystem> hostsToDeploy = DeployProxyIso(vm);

            // A missing or empty host list marks deployment as initiated so later calls do not
            // retry.
            if ((hostsToDeploy == null) || (hostsToDeploy.Count < 1))
            {
                WriteToLog(null, "WARNING: Incremental proxy deployment failed to deploy proxies (no iso).", LOGLEVEL_TWO);
                proxiesInitiated = true;
                return;
            }

            int maxCountOfProxy = 0;

            foreach (LVDR_DataSet.ProxyGroupEsxRow r in dp.DataSet.ProxyGroupEsx.Rows)
            {
                if (String.IsNullOrEmpty(r.esxIp)) { continue; }

                if (exportHosts.Find((HostSystem ss) => { return(GetIp(ss) == r.esxIp); }) != null)
                {
                    maxCountOfProxy++;
                }
            }

            WriteToLog(null, "DeployExportProxies detected to deploy " + maxCountOfProxy + " proxies now, detected " + VMsInBackupGroup.Count + " VMs to run", LOGLEVEL_THREE);

            // No more proxies than VMs are deployed: 2 possible proxies with 1 VM in the backup
            // group gives a limit of 1.
            if (VMsInBackupGroup.Count < maxCountOfProxy)
            {
                maxCountOfProxy = VMsInBackupGroup.Count;
            }

            ProxyNetConfig pn = null;
            VirtualMachine eProxy = null;
            HostSystem hostSystem_;
            object[] result = null;
            object[] resultTask = null;
            foreach (HostSystem ss in exportHosts)
            {
                // The limit is checked before each host, so the loop stops as soon as enough
                // proxies were verified; with a limit of 0 and no earlier proxies it stops
                // immediately.
                if (exportProxiesIncB.Count == maxCountOfProxy)
                {
                    break;
                }

                // A host is used only if IsValidExportHost accepts it for at least one VM of the
                // backup group with the current datastore list.
                bool validHostForBackup = false;
                foreach (VirtualMachine vm_ in VMsInBackupGroup)
                {
                    if (IsValidExportHost(ss, vm_, DatastoreList))
                    {
                        validHostForBackup = true;
                        break;
                    }
                }

                if (!validHostForBackup)
                {
                    WriteToLog(null, "Skipped ESX '" + ss.Name + "' for proxy deployment", LOGLEVEL_THREE);
                    continue;
                }

                hostSystem_ = hostsToDeploy.Find((HostSystem sss) => { return sss.Id == ss.Id; });
                if (hostSystem_ == null)
                {
                    continue;
                }

                // A host without a usable proxy network config or IP is skipped; nothing has been
                // created for it yet.
                pn = GetNewProxyIp(ss);
                if ((pn == null) || (pn.Ip == null))
                {
                    continue;
                }

                WriteToLog(null, "Deploying proxy for ESX: " + hostSystem_.Name + " (" + pn.Ip.ToString() + ")", LOGLEVEL_THREE);

                // Index 0 of each GetProperties result holds the single requested property: the
                // resource pool of the host's compute resource and the VM folder of its
                // datacenter.
                ManagedObjectReference crMor = (ManagedObjectReference)GetProperties(null, ComputeResource.GetMOref(hostSystem_.Parent.Value), new string[] { "resourcePool" }, null)[0];
                ManagedObjectReference folderMor = (ManagedObjectReference)GetProperties(null, Datacenter.GetMOref(FindDatacenter(hostSystem_).Id), new string[] { "vmFolder" }, null)[0];
                string dirNameProxy = "lvdrepx_" + _backupGroup + "_" + pn.Ip.ToString().Substring(pn.Ip.ToString().LastIndexOf(".") + 1);

                try
                {
                    // An existing directory with that name is renamed to the same name prefixed by
                    // mainTimestamp, using the datacenter of the VM passed in; any failure here is
                    // only logged and deployment continues.
                    if (FindFileOrDirectory(null, "[" + pn.Datastore + "]" + dirNameProxy, false))
                    {
                        resultTask = WaitForValuesVC(null, _service.MoveDatastoreFile_Task(_service.RetrieveServiceContent(LVDRComponent.ServiceInstance).fileManager, "[" + pn.Datastore + "]" + dirNameProxy, Datacenter.GetMOref(currentDatacenterMap[vm].Id), "[" + pn.Datastore + "]" + mainTimestamp + dirNameProxy, Datacenter.GetMOref(currentDatacenterMap[vm].Id), true, true));
                        if ((resultTask != null) && (resultTask.Length > 0) && resultTask[0].Equals(TaskInfoState.success))
                        {
                            WriteToLog(null, "WARNING: Detected (and moved) previously proxy directory: [" + pn.Datastore + "]" + dirNameProxy, LOGLEVEL_TWO);
                        }
                        else
                        {
                            WriteToLog(null, "WARNING: Failed to delete existing directory for the current proxy VM.", LOGLEVEL_TWO);
                        }
                    }
                }
                catch (Exception deleteDirEx)
                {
                    WriteToLog(null, "WARNING: Failed to verify proxyVM-folder: [" + pn.Datastore + "]" + dirNameProxy + ": " + deleteDirEx.ToString(), LOGLEVEL_THREE);
                }

                // The datastore entry is matched to the proxy datastore name case-insensitively.
                Datastore datastore = DatastoreList.Find((Datastore d_) => { return d_.Name.ToLower() == pn.Datastore.ToLower(); });
                result = null;

                try
                {
                    WriteToLog(null, dirNameProxy + " " + datastore.Name + " " + pn.Network + " " + crMor + " " + folderMor + " " + hostSystem_.Id + " [" + pn.Datastore + "] lvdrepx/" + hostSystem_.CurrentProxyIsoFileName, LOGLEVEL_TWO);
                    // The proxy VM is built from the ISO stored under lvdrepx on the same
                    // datastore; the waited result holds the task state at index 0, the fault at
                    // index 1 and the new VM reference at index 2, as used below.
                    result = WaitForValuesVC(null, VirtualMachine.CreateProxyVM(dirNameProxy, GetVimVcenter(null), datastore, pn.Network, crMor, folderMor, HostSystem.GetMOref(hostSystem_.Id), "[" + pn.Datastore + "] lvdrepx/" + hostSystem_.CurrentProxyIsoFileName));
                }
                catch (Exception ex)
                {
                    // A failed call drops this IP from IPaddressesProxyGlobal and moves on to the
                    // next host.
                    WriteToLog(null, "WARNING: Failed to create proxy (vCenter communication failed)", LOGLEVEL_TWO);

                    if (IPaddressesProxyGlobal.Contains(pn.Ip.ToString()))
                    {
                        IPaddressesProxyGlobal.Remove(pn.Ip.ToString());
                    }

                    WriteToLog(null, ex.ToString(), LOGLEVEL_THREE);
                    continue;
                }

                if (result == null)
                {
                    // A null result is only logged; the loop goes on to the next host.
                    WriteToLog(null, "WARNING: Malformatted result set from  VirtualMachine.CreateProxyVM (null)", LOGLEVEL_TWO);
                }
                else if (!result[0].Equals(TaskInfoState.success))
                {
                    if (IPaddressesProxyGlobal.Contains(pn.Ip.ToString()))
                    {
                        IPaddressesProxyGlobal.Remove(pn.Ip.ToString());
                    }

                    // A non-success state is written to the event log as a warning with id 11,
                    // using the fault message from index 1.
                    WriteToLog(null, "WARNING: Failed to deploy proxy. Reason (" + result[0] + "): " + ((LocalizedMethodFault)result[1]).localizedMessage, EventLogEntryType.Warning, 11, true);
                }
                else
                {
                    // proxyVim is the fetched proxy VM, used for cluster membership and for the IP
                    // change.
                    VirtualMachine proxyVim = GetVirtualMachine(new VirtualMachine(((ManagedObjectReference)result[2]).Value));

                    // For each DRS-enabled cluster holding the proxy, a per-VM override with
                    // manual behavior and DRS disabled keeps DRS from moving the proxy off the
                    // host chosen for it; modify=true merges this into the existing cluster
                    // config.
                    foreach (ComputeResource c in computeResourceList)
                    {
                        if (c.IsCluster && c.DRSenabled && IsInCluster(c.Id, proxyVim))
                        {
                            WriteToLog(null, "Setting DRS automation level to manual for the proxy being created...", LOGLEVEL_THREE);

                            try
                            {
                                ClusterConfigSpecEx clusSpecEx = new ClusterConfigSpecEx();
                                clusSpecEx.drsVmConfigSpec = new ClusterDrsVmConfigSpec[] { new ClusterDrsVmConfigSpec() };
                                clusSpecEx.drsVmConfigSpec[0].info = new ClusterDrsVmConfigInfo();
                                clusSpecEx.drsVmConfigSpec[0].info.behavior = DrsBehavior.Manual;
                                clusSpecEx.drsVmConfigSpec[0].info.key = (ManagedObjectReference)result[2];
                                clusSpecEx.drsVmConfigSpec[0].info.enabled = false;
                                clusSpecEx.drsVmConfigSpec[0].info.enabledSpecified = true;
                                resultTask = WaitForValuesVC(null, _service.ReconfigureComputeResource_Task(ComputeResource.GetMOref(c.Id), clusSpecEx, true));

                                if ((resultTask != null) && (resultTask.Length > 0) && resultTask[0].Equals(TaskInfoState.success))
                                {
                                    WriteToLog(null, "Reconfiguration for DRS cluster for the current proxy succeeded.", LOGLEVEL_TWO);
                                }
                                else
                                {
                                    WriteToLog(null, "WARNING: Failed to reconfigure DRS cluster for the current proxy.", LOGLEVEL_TWO);
                                }
                            }
                            catch (Exception drsEx)
                            {
                                WriteToLog(null, "WARNING: Failed to reconfigure DRS cluster for the current proxy: " + drsEx.ToString(), LOGLEVEL_THREE);
                            }
                        }
                    }

                    // The proxy IP config is written before power-on; if that fails the IP entry
                    // is removed and the VM is destroyed without waiting for the task.
                    if (!FixIpInVmxFile(hostSystem_, proxyVim, pn))
                    {
                        WriteToLog(null, "WARNING: Failed to fix ip for proxy: " + pn.Ip.ToString(), LOGLEVEL_THREE);

                        if (IPaddressesProxyGlobal.Contains(pn.Ip.ToString()))
                        {
                            IPaddressesProxyGlobal.Remove(pn.Ip.ToString());
                        }

                        GetVimVcenter(null).Destroy_Task((ManagedObjectReference)result[2]);
                    }
                    else
                    {
                        WriteToLog(null, "DeployExportProxies: Successfully changed IP on proxy: " + pn.Ip, LOGLEVEL_THREE);

                        try
                        {
                            // The proxy is powered on explicitly on the chosen host; a non-success
                            // state logs the fault if it can be read, removes the IP entry and
                            // destroys the VM.
                            resultTask = WaitForValuesVC(null, GetVimVcenter(null).PowerOnVM_Task((ManagedObjectReference)result[2], HostSystem.GetMOref(hostSystem_.Id)));

                            if (!resultTask[0].Equals(TaskInfoState.success))
                            {
                                WriteToLog(null, "WARNING: Failed to power-on proxy: " + pn.Ip.ToString(), LOGLEVEL_TWO);

                                try
                                {
                                    WriteToLog(null, "ERROR: " + ((LocalizedMethodFault)resultTask[1]).localizedMessage, LOGLEVEL_TWO);
                                }
                                catch
                                {
                                    WriteToLog(null, "ERROR: Failed to fetch failing reason.", LOGLEVEL_THREE);
                                }

                                if (IPaddressesProxyGlobal.Contains(pn.Ip.ToString()))
                                {
                                    IPaddressesProxyGlobal.Remove(pn.Ip.ToString());
                                }

                                GetVimVcenter(null).Destroy_Task((ManagedObjectReference)result[2]);
                                continue;
                            }
                        }
                        catch (Exception eee)
                        {
                            // An exception while powering on removes the IP entry and goes to the
                            // next host but does not destroy the VM.
                            WriteToLog(null, "WARNING: Failed to power-on proxy (vCenter communication failed)", LOGLEVEL_TWO);

                            if (IPaddressesProxyGlobal.Contains(pn.Ip.ToString()))
                            {
                                IPaddressesProxyGlobal.Remove(pn.Ip.ToString());
                            }

                            WriteToLog(null, eee.ToString(), LOGLEVEL_THREE);
                            continue;
                        }

                        eProxy = null;
                        try
                        {
                            // The VM is re-read and its GuestInfo cleared so the polling loop
                            // below always starts from a fresh query.
                            eProxy = GetVirtualMachine(new VirtualMachine(((ManagedObjectReference)result[2]).Value));
                            eProxy.GuestInfo = null;
                        }
                        catch { }

                        int retryNoOfTimes = 0;
                        // One wait precedes the first query to give the guest time to boot.
                        Thread.Sleep(TIMEOUT_VIX_GUESTINFO);

                        if (eProxy == null)
                        {
                            WriteToLog(null, "WARNING: Failed to get info for the proxy VM being deployed...", LOGLEVEL_THREE);
                        }
                        else
                        {
                            // Each pass reads the guest property; once present, a successful ping
                            // of the assigned IP stamps that IP into GuestInfo and ends the loop,
                            // otherwise GuestInfo is cleared and the pass repeats. The counter is
                            // checked before it is raised, so at most 17 reads happen, with retry
                            // values 0 to 16.
                            while (eProxy.GuestInfo == null)
                            {
                                eProxy.GuestInfo = (GuestInfo)GetProperties(null, VirtualMachine.GetMOref(eProxy.Value), new string[] { "guest" }, null)[0];

                                if (eProxy.GuestInfo != null)
                                {
                                    if (PrintPingStats(null, pn.Ip.ToString()))
                                    {
                                        eProxy.GuestInfo.ipAddress = pn.Ip.ToString();
                                        break;
                                    }

                                    eProxy.GuestInfo = null;
                                }

                                if (retryNoOfTimes > 15)
                                {
                                    break;
                                }

                                retryNoOfTimes++;
                                Thread.Sleep(TIMEOUT_VIX_GUESTINFO);
                            }

                            if (retryNoOfTimes > 0)
                            {
                                WriteToLog(null, "DeployExportProxies (verify proxy IP) retries: " + retryNoOfTimes, LOGLEVEL_THREE);
                            }

                            // Success requires a reply by retry 15; a reply found on the last
                            // read, with the counter at 16, still fails this test and the proxy is
                            // destroyed.
                            if ((eProxy.GuestInfo != null) && (retryNoOfTimes <= 15))
                            {
                                exportProxiesIncB.Add(eProxy);

                                // The IP is mapped to the proxy's VM reference, and the host's
                                // CountOfProxies is raised for this proxy.
                                IPaddressesProxyGlobal[pn.Ip.ToString()] = (ManagedObjectReference)result[2];
                                hostSystem_.CountOfProxies++;
                                UpdateProgressThread(-17, eProxy, "Deployed Local DS-VDR Proxy");
                                WriteToLog(null, "SUCCESS: Deployed proxy: " + pn.Ip.ToString(), LOGLEVEL_TWO);
                            }
                            else
                            {
                                WriteToLog(null, "WARNING: DeployExportProxy failed to verify IP address for proxy: " + pn.Ip.ToString() + " " + eProxy.GuestInfo, LOGLEVEL_TWO);
                                // An unverified proxy is removed from vCenter through
                                // DestroyProxyVMvCenter.
                                DestroyProxyVMvCenter(eProxy);
                            }
                        }
                    }
                }
            }

            // Set after the loop whatever the outcome, so a run deploys proxies only once even if
            // none succeeded.
            proxiesInitiated = true;

            // Zero proxies is logged as an error, but the method still returns normally and leaves
            // exportProxiesIncB empty.
            if (exportProxiesIncB.Count == 0)
            {
                WriteToLog(null, "ERROR: DeployExportProxies: Deployed " + exportProxiesIncB.Count + " proxies.", LOGLEVEL_THREE);
            }
            else
            {
                WriteToLog(null, "SUCCESS: DeployExportProxies: Deployed " + exportProxiesIncB.Count + " proxies.", LOGLEVEL_THREE);
            }
        }
        #endregion

    }
}
