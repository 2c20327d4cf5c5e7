/*
<Configuration version="1.0.0.0">
<References>
<Reference type="MSPrivate">Microsoft.MetadirectoryServicesEx.dll</Reference>
<Reference type="NormalPrivate">System.Management.Automation.dll</Reference>
</References>
</Configuration>
*/
namespace FIM.Extensions.Common.Library
{
    using System;
    using System.Collections.Generic;

    using Microsoft.MetadirectoryServices;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Security;
    using System.IO;

    public class PowershellUtils
    {


        /// <summary>
        /// Opens a local runspace when host is null or empty, otherwise a WinRM runspace on port
        /// 5985 (5986 for https) unless the host names its own, with the given credentials; the
        /// caller owns the returned runspace and must close it. authenticationMechanism names an
        /// AuthenticationMechanism (Default when empty).
        /// </summary>
        public Runspace OpenRunSpace(string host, String user, SecureString password, string authenticationMechanism = null)
        {
            // Remote shell  
            string shellUri = "http://schemas.microsoft.com/powershell/Microsoft.PowerShell";

            Runspace rs;

            if (string.IsNullOrEmpty(host))
            {
                // local / current instance open
                rs = RunspaceFactory.CreateRunspace();
                rs.Open();
                return rs;
            }

            PSCredential pSCred = this.CreatePSCredential(user, password);

            // append /WSman, and before it :5985 (:5986 for https) if the host names no port of its own
            if (!host.ToLower().EndsWith("/wsman"))
            {
                if (host.LastIndexOf(':') <= host.IndexOf("//"))
                {
                    host += host.ToLower().StartsWith("https://") ? ":5986" : ":5985";
                }
                host += "/wsman";
            }
            if (!host.ToLower().StartsWith("http://") && !host.StartsWith("https://"))
            {
                host = "HTTP://" + host;
            }

            // Throws UriFormatException when the assembled string is not a valid absolute URI.
            Uri brokerUri = new Uri(host);

            WSManConnectionInfo connectionInfo = new WSManConnectionInfo(brokerUri, shellUri, pSCred);
            connectionInfo.AuthenticationMechanism = string.IsNullOrEmpty(authenticationMechanism) ? AuthenticationMechanism.Default : (AuthenticationMechanism)Enum.Parse(typeof(AuthenticationMechanism), authenticationMechanism, true);

            rs = RunspaceFactory.CreateRunspace(connectionInfo);
            try
            {
                rs.Open();
            }
            catch
            {
                rs.Dispose();
                throw;
            }
            return rs;
        }


        public PSCredential CreatePSCredential(string username, SecureString password)
        {
            //get new PSCredential
            PSCredential psCred = new PSCredential(username, password);
            return psCred;
        }

        public void AddPlugins(string plugins, ref Runspace runspace)
        {
            if (!string.IsNullOrEmpty(plugins))
            {
                PowerShell powershell;
                // Each snap-in gets its own PowerShell instance bound to the same runspace.
                foreach(String plugin in plugins.Split(','))
                {
                    powershell = PowerShell.Create();
                    powershell.Runspace = runspace;
                    powershell.AddCommand("Add-PSSnapin");
                    powershell.AddParameter("name", plugin.Trim());
                    powershell.Invoke();
                    Exception error = powershell.Streams.Error.Count > 0 ? powershell.Streams.Error[0].Exception : null;
                    powershell.Dispose();
                    // A snap-in that fails to load (one not installed) stops here with its error.
                    if (error != null)
                    {
                        throw error;
                    }
                }

            }
        }

        /// <summary>
        /// The whole file is added as one script; a missing file throws from the StreamReader
        /// constructor.
        /// </summary>
        public void AddScriptFromFile(string filename, ref PowerShell powershell)
        {
            //use StreamReader object to read the powershell 
            //script file that was passed in as a parameter.
            //Use a stream to open up the file
            using (StreamReader fileStream = new StreamReader(filename))
            {
                //read the stream and store it as a string
                string script = fileStream.ReadToEnd();
                //addd the script
                powershell.AddScript(script);
            }
        }

        public bool ExecutePowershell(PowerShell powershell, ref string errorMsg, Boolean treatWarningsAsError = false)
        {
            ICollection<PSObject> psOutput = null;

            return (ExecutePowershell(powershell, ref psOutput, ref errorMsg, treatWarningsAsError));

        }
        
        /// <summary>
        /// Returns false on a thrown exception, on any error record, or on warnings when
        /// treatWarningsAsError is set; psResults keeps the output even when false is returned.
        /// </summary>
        public bool ExecutePowershell(PowerShell powershell, ref ICollection<PSObject> psResults, ref string errorMsg, Boolean treatWarningsAsError = false)
        {
            try
            {
                psResults = powershell.Invoke();

                if (powershell.Streams.Error.Count > 0)
                {
                    // Each record overwrites errorMsg, so only the last error is kept.
                    foreach (ErrorRecord er in powershell.Streams.Error)
                    {
                        errorMsg = "Error : " + er.Exception.Message;
                    }
                    return false;
                }

                // Error records are checked first, so warnings are never reported when an error
                // also occurred.
                if (powershell.Streams.Warning.Count > 0)
                {
                    foreach (WarningRecord wr in powershell.Streams.Warning)
                    {
                        errorMsg = "Warning : " + wr.Message;
                    }
                    if (treatWarningsAsError)
                    {
                        return false;
                    }
                }
                else
                {
                    errorMsg = null;
                }

                return true;

            }
            catch (Exception e)
            {

                errorMsg = e.Message;

                return false;
            }

        }

        /// <summary>
        /// return the filename including the complete path
        /// </summary>
        /// <param name="fileName">filename with or without path and/or fileextension</param>
        /// <returns>filename with complete path or null if file not found</returns>
        public String resolvePSFileName(String fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                return null;
            }

            // add fileextension if missing
            String lfilename = fileName;
            String directory = Utils.ExtensionsDirectory;

            if (!lfilename.EndsWith(".ps1", StringComparison.OrdinalIgnoreCase))
            {
                lfilename = lfilename + ".ps1";
            }

            // A name relative to the current working directory wins over the extensions directory.
            if (File.Exists(lfilename))
            {
                return lfilename;
            }

            if (File.Exists(directory + @"\" + lfilename))
            {
                return directory + @"\" + lfilename;
            }
            return null;
        }
        
        /// <summary>
        /// this function creates an secure string from a plain string 
        /// </summary>
        /// <param name="plainString">the string to convert</param>
        /// <returns>the secure string</returns>
        public SecureString ConvertToSecureString(String plainString)
        {
            // Null or empty input yields null rather than an empty SecureString.
            if (String.IsNullOrEmpty(plainString))
            {
                return null;
            }
            // convert string to Char array
            char[] chars = plainString.ToCharArray();
            SecureString secure = new SecureString();
            foreach (char c in chars)
            {
                secure.AppendChar(c);
            }
            return secure;
        }

    }

}
