namespace Seldara.LVDR
{
    using System;
    using Seldara.LVDR.DB;
    using Seldara.LVDR.SocketInterface;

    // the following is C# binding of a sample WSDL-based webservice, but modified to take on one phyiscal machine
    class ConverterInterface
    {
        LVDRManager tm;

        private static bool RemoteCertificateValidation(Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }

        public ConverterInterface(LVDRManager tm)
        {
            this.tm = tm;
        }

        // BEGIN function pushAgent
        ///
        /// push agent to the physical machine
        ///
        private QueryPtoVSourceResult pushAgent(ConverterApi.ConverterService _converterService,
                                                ConverterApi.ConverterComputerSpecLiveComputerLocation liveLocation,
                                                ConverterApi.ConverterServerContent _converterServerContent,
                                                ConverterApi.ConverterComputerSpec liveSourceSpec,
                                                string hostname,
                                                string username,
                                                string password)

        {
            const Int32 timeout = 180;
            const Int32 retries = 5;

            QueryPtoVSourceResult result = new QueryPtoVSourceResult();

            // are we already installed?
            bool isAgentInstalled = false;
            try
            {
                _converterService.ConverterValidateAgentAvailability(_converterServerContent.queryManager, liveSourceSpec);
                isAgentInstalled = true;
            }
            catch (Exception)
            {
                // ignore
                // we'll assume its because we aren't installed
            }

            if (!isAgentInstalled)
            {

                // there is a setting called:
                // forceReboot
                // if it is set, we aren't going to come back to life until a reboot
                bool forceRebootFlag = false;

                Int32 port = 9089;

                try
                {
                    // first install the agent on this physical machine using the user's credentials
                    ConverterApi.ConverterAgentManagerAgentDeploymentResult deploymentResult = _converterService.ConverterInstallAgent(
                            _converterServerContent.agentManager,       // _serviceContent.agentManager
                            hostname,                                   // selected this physop to use (hostname) 
                            port,                                       // dsagent sdk port
                            true,                                       // use SSL
                            username,                                   // credential username
                            password,                                   // credential password
                            forceRebootFlag,                            // force reboot flag
                            true);                                      // true = wait for install to complete

                    if (deploymentResult.status != ConverterApi.ConverterAgentManagerDeploymentStatus.success)
                    {
                        result.isValid = false;
                        result.errorMsg = "Installing Converter Agent failed.";
                        return result;
                    }

                    // now try to see if we can see it online
                    // this will give us the self signed SSL thumbprint

                    // perform the validate
                    string err = "";
                    for (Int32 I = 0; I < retries; ++I)
                    {
                        try
                        {
                            _converterService.ConverterValidateAgentAvailability(_converterServerContent.queryManager, liveSourceSpec);
                            isAgentInstalled = true;
                            break;
                        }
                        catch (Exception e)
                        {
                            string m = e.Message;
                            if (m.IndexOf("thumbprint") > 0)    // get SSLThumbprint here
                            {
                                m = m.Substring(m.IndexOf("thumbprint"));
                                m = m.Substring(m.IndexOf(":") + 2, m.LastIndexOf(":") - m.IndexOf(":") + 1);
                                liveLocation.sslThumbprint = m;
                                try
                                {
                                    _converterService.ConverterValidateAgentAvailability(_converterServerContent.queryManager, liveSourceSpec);
                                }
                                catch (Exception e2)
                                {
                                    result.isValid = false;
                                    result.errorMsg = e2.Message;
                                    return result;
                                }
                            }
                            else
                            {
                                err = e.Message;
                                System.Threading.Thread.Sleep(timeout * 1000);
                            }
                        }
                    }

                    if (isAgentInstalled == false)
                    {
                        result.isValid = false;
                        result.errorMsg = "Failed to validate Converter agent state. " + err;
                        return result;
                    }
                }
                catch (System.Web.Services.Protocols.SoapException ex)
                {
                    result.isValid = false;
                    result.errorMsg = ex.Message;
                    return result;
                }
                catch (Exception ex)
                {
                    result.isValid = false;
                    result.errorMsg = ex.Message;
                    return result;
                }
            }
            if (isAgentInstalled)
            {
                result.isValid = true;
            }

            return result;
        } // END function pushAgent

        ///
        /// Query the physical machine <hostname> (and return info if successful, for remote agent <port>)
        ///
        /// result.isValid, if false, check result.errorMsg for details
        ///          if true, result.options result.agentinfo result.agentVolume has all the required data
        ///
        public QueryPtoVSourceResult QueryPhysicalMachine(string hostname, string username, string password)
        {

            int step = 0; //Chunk of executable code
            QueryPtoVSourceResult result = new QueryPtoVSourceResult();

            if (string.IsNullOrEmpty(hostname) || string.IsNullOrEmpty(username))
            {
                result.isValid = false;
                result.errorMsg = "Error getting hostname or username";
                return result;
            }

            try
            {
                bool doConverterLogin = false;

                string ConvUser = "";
                string ConvPass = "";

                // this is the login credential for the local Converter (admin user), the hostname is the physical source we want to query via agent
                foreach (LVDR_DataSet.SettingsRow setting in tm.DbData.DataSet.Settings)
                {
                    if (setting.name == "ConvUser")
                    {
                        ConvUser = setting.value;
                    }
                    if (setting.name == "ConvPass")
                    {
                        ConvPass = Seldara.LVDR.LVDRComponent.Decrypt(setting.value, false);
                    }
                }

                step = 1;

                doConverterLogin = !string.IsNullOrEmpty(ConvUser);

                step = 2;

                // only host is the target, ie. \\HOST\ => HOST
                while (hostname.IndexOf('\\') == 0)
                {
                    hostname = hostname.Substring(1);
                }
                int slashIndex = hostname.IndexOf('\\');
                if (slashIndex >= 0)
                {
                    hostname = hostname.Substring(0, slashIndex);
                }

                ConverterApi.ManagedObjectReference ConverterServiceInstance = new ConverterApi.ManagedObjectReference();
                ConverterServiceInstance.type = "ConverterServiceInstance"; // hard-coded for Converter
                ConverterServiceInstance.Value = "ServiceInstance";         // hard-coded for Converter

                string url = Seldara.LVDR.LVDRBackup.getConverterHttpsUrl();

                ConverterApi.ConverterService _converterService = new ConverterApi.ConverterService();
                _converterService.Url = url;
                _converterService.CookieContainer = new System.Net.CookieContainer();

                System.Net.ServicePointManager.SecurityProtocol = System.Net.ServicePointManager.SecurityProtocol
                                                                 | System.Net.SecurityProtocolType.Tls11
                                                                 | System.Net.SecurityProtocolType.Tls12;

                // ignore certificates (local or unknown certificate authority)
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(RemoteCertificateValidation);

                ConverterApi.ConverterServerContent _converterServerContent = null;
                ConverterApi.ConverterUserSession _converterUserSession = null;

                step = 3;
                try
                {
                    _converterServerContent = (ConverterApi.ConverterServerContent)_converterService.ConverterRetrieveServiceContent(ConverterServiceInstance);
                    if (_converterServerContent.sessionManager == null)
                    {
                        result.isValid = false;
                        result.errorMsg = "" + "Session Manager is null";
                        return result;
                    }

                    if (doConverterLogin)   // if username is set, then attempt a login
                    {
                        // the username / password arguments are not used for converter - only for target machine
                        _converterUserSession = _converterService.ConverterLogin(_converterServerContent.sessionManager, ConvUser, ConvPass, null);
                    }
                    else
                    {
                        _converterUserSession = _converterService.ConverterImpersonate(_converterServerContent.sessionManager, null);
                    }

                    if (_converterUserSession == null)
                    {
                        result.isValid = false;
                        result.errorMsg = "" + "Failed to fetch a user session";
                        return result;
                    }
                }
                catch (System.Web.Services.Protocols.SoapException ex)
                {
                    result.isValid = false;
                    result.errorMsg = "" + ex.Message;
                    return result;
                }
                catch (Exception ex)
                {
                    result.isValid = false;
                    result.errorMsg = "" + ex.Message;
                    return result;
                }

                step = 4;
                ConverterApi.ConverterComputerSpecLiveComputerLocation liveLocation = new ConverterApi.ConverterComputerSpecLiveComputerLocation();
                liveLocation.hostname = hostname;
                liveLocation.username = username;
                liveLocation.password = password;
                liveLocation.osType = "windowsOs";
                step = 5;
                // initial spec
                ConverterApi.ConverterComputerSpec liveSourceSpec = new ConverterApi.ConverterComputerSpec();
                liveSourceSpec.location = liveLocation; //Location of Physical Source Machine

                step = 6;
                result = pushAgent(_converterService, liveLocation, _converterServerContent,
                                   liveSourceSpec, hostname, username, password);
                if (!result.isValid)    // failed push, possibly because wrong OS set (assume windows first, try LINUX)
                {
                    liveLocation.osType = "linuxOs";
                    result = pushAgent(_converterService, liveLocation, _converterServerContent,
                                       liveSourceSpec, hostname, username, password);
                    if (!result.isValid)    // still no go, return the result
                    {
                        return result;
                    }

                }

                // by default, to windowsOs
                liveLocation.osType = "windowsOs";
                step = 7;
                // attempt call twice (for reboots, it is called after reboot and seems to work)
                // unless OS setting is set to linux, should only be called once
                try
                {
                    _converterService.ConverterQuery(_converterServerContent.queryManager,      // _converterServerContent.queryManager
                                                    liveSourceSpec);                            // Live Source Machine
                }
                catch (Exception ex)
                {
                    // we need to interpret the exceptions and possibly call it again
                    try
                    {
                        if (ex.Message.IndexOf("to access the remote") > 0)   // "Insufficient credentials? must be admin access!
                        {
                            liveLocation.osType = "linuxOs";
                            _converterService.ConverterQuery(_converterServerContent.queryManager,      // _converterServerContent.queryManager
                                                             liveSourceSpec);                           // Live Source Machine
                        }
                        else if (ex.Message.IndexOf("thumbprint") > 0)    // get SSLThumbprint here
                        {
                            string sslThumbprint = ex.Message.Substring(ex.Message.IndexOf("thumbprint"));
                            sslThumbprint = sslThumbprint.Substring(sslThumbprint.IndexOf(":") + 2, sslThumbprint.LastIndexOf(":") - sslThumbprint.IndexOf(":") + 1);
                            liveLocation.sslThumbprint = sslThumbprint;

                            // call again with the thumbprint this time
                            try
                            {
                                _converterService.ConverterQuery(_converterServerContent.queryManager,      // _converterServerContent.queryManager
                                                                 liveSourceSpec);                           // Live Source Machine
                            }
                            catch (Exception e2)
                            {
                                result.isValid = false;
                                result.errorMsg = e2.Message;
                                return result;
                            }
                        }
                        else    //"The target machine responded with error message:  A device attached to the system is not functioning. "
                        {
                            result.isValid = false;
                            result.errorMsg = ex.Message;
                            return result;
                        }

                    }
                    catch (Exception e2)
                    {
                        if (liveLocation.osType.Equals("linuxOs") && e2.Message.IndexOf("thumbprint") > 0)    // get SSLThumbprint here
                        {
                            string sslThumbprint = e2.Message.Substring(e2.Message.IndexOf("thumbprint"));
                            sslThumbprint = sslThumbprint.Substring(sslThumbprint.IndexOf("'") + 1, sslThumbprint.LastIndexOf("'") - sslThumbprint.IndexOf("'") - 1);
                            liveLocation.sslThumbprint = sslThumbprint;

                            // call again with the thumbprint this time
                            try
                            {
                                _converterService.ConverterQuery(_converterServerContent.queryManager,      // _converterServerContent.queryManager
                                                                 liveSourceSpec);                           // Live Source Machine
                            }
                            catch (Exception e3)
                            {
                                result.isValid = false;
                                result.errorMsg = e3.Message;
                                return result;
                            }

                        }
                        else
                        {
                            result.isValid = false;
                            result.errorMsg = e2.Message;
                            return result;
                        }
                    }
                }

                step = 8;
                result.isValid = true;
            }
            catch (Exception e)
            {
                result.isValid = false;
                result.errorMsg = step.ToString() + " " + e.ToString();
            }

            return result;
        } // END function QueryPhysicalMachine
    }
}
