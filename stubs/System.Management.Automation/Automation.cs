// Stand-in for Windows PowerShell's System.Management.Automation: only the members that this
// project calls. No PowerShell engine runs under Mono, so each Invoke hands its commands and
// parameters to the real PowerShell 7 ("pwsh" on the PATH: the dotnet tool PowerShell) and brings
// back the output objects, the error and warning records, and a terminating error as an exception.
namespace System.Management.Automation
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management.Automation.Runspaces;
    using System.Net;
    using System.Security;
    using System.Text;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public sealed class PSCredential
    {
        public PSCredential(string userName, SecureString password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; private set; }

        public SecureString Password { get; private set; }
    }

    public class PSObject
    {
        public PSObject(object obj)
        {
            BaseObject = obj;
        }

        public object BaseObject { get; private set; }

        public override string ToString()
        {
            return Convert.ToString(BaseObject);
        }
    }

    public class ErrorRecord
    {
        public ErrorRecord(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public class WarningRecord
    {
        public WarningRecord(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    public sealed class PSDataStreams
    {
        public PSDataStreams()
        {
            Error = new Collection<ErrorRecord>();
            Warning = new Collection<WarningRecord>();
        }

        public Collection<ErrorRecord> Error { get; private set; }

        public Collection<WarningRecord> Warning { get; private set; }
    }

    public sealed class PowerShell : IDisposable
    {
        private static readonly Lazy<string> runnerFile = new Lazy<string>(WriteRunner);
        private readonly List<JObject> commands = new List<JObject>();

        private PowerShell()
        {
            Streams = new PSDataStreams();
        }

        public Runspace Runspace { get; set; }

        public PSDataStreams Streams { get; private set; }

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddCommand(string cmdlet)
        {
            return Add(cmdlet, false);
        }

        public PowerShell AddScript(string script)
        {
            return Add(script, true);
        }

        public PowerShell AddParameter(string parameterName, object value)
        {
            ((JArray)commands.Last()["Parameters"]).Add(new JObject { { "Name", parameterName }, { "Value", ToJson(value) } });
            return this;
        }

        /// <summary>
        /// Runs the commands as one pipeline in a new pwsh process. Error and warning records go to
        /// Streams; a terminating error throws RuntimeException with its message.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            // Runspace is never read, so the commands always run in a local pwsh process, even for
            // a runspace opened on a WSMan connection; the real PowerShell runs them in the
            // runspace assigned. Each Invoke here also starts a new process, so variables and
            // modules do not carry over between calls.
            var job = new JObject { { "Commands", new JArray(commands) } };
            var startInfo = new ProcessStartInfo("pwsh", "-NoProfile -NonInteractive -File \"" + runnerFile.Value + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            string resultLine;
            using (Process process = Process.Start(startInfo))
            {
                byte[] input = new UTF8Encoding(false).GetBytes(job.ToString(Formatting.None));
                process.StandardInput.BaseStream.Write(input, 0, input.Length);
                process.StandardInput.Close();
                resultLine = process.StandardOutput.ReadToEnd().Split('\n').LastOrDefault(line => line.StartsWith("RESULT:"));
                process.WaitForExit();
            }
            if (resultLine == null)
            {
                throw new RuntimeException("pwsh returned no result.");
            }
            // Dates stay strings, and all output comes back as JSON-shaped values (Hashtable,
            // object[], int or long, string, bool, double or null), unlike the real Invoke, which
            // returns the objects themselves wrapped in PSObject.
            var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
            JObject result = JsonConvert.DeserializeObject<JObject>(resultLine.Substring("RESULT:".Length), settings);
            foreach (JToken error in (JArray)result["Errors"])
            {
                // Only the message survives; the real ErrorRecord also carries category, target
                // and invocation details.
                Streams.Error.Add(new ErrorRecord(new RuntimeException((string)error)));
            }
            foreach (JToken warning in (JArray)result["Warnings"])
            {
                Streams.Warning.Add(new WarningRecord((string)warning));
            }
            if (result["Failure"].Type != JTokenType.Null)
            {
                throw new RuntimeException((string)result["Failure"]);
            }
            return new Collection<PSObject>(((JArray)result["Output"]).Select(output => new PSObject(FromJson(output))).ToList());
        }

        public void Dispose()
        {
        }

        private PowerShell Add(string text, bool isScript)
        {
            commands.Add(new JObject { { "Text", text }, { "IsScript", isScript }, { "Parameters", new JArray() } });
            return this;
        }

        private static JToken ToJson(object value)
        {
            var credential = value as PSCredential;
            if (credential != null)
            {
                return new JObject { { "UserName", credential.UserName }, { "Password", new NetworkCredential("", credential.Password).Password } };
            }
            if (value is IEnumerable && !(value is string))
            {
                return new JArray(((IEnumerable)value).Cast<object>().Select(ToJson));
            }
            return new JValue(value);
        }

        private static object FromJson(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var table = new Hashtable();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        table[property.Name] = FromJson(property.Value);
                    }
                    return table;
                case JTokenType.Array:
                    return token.Select(FromJson).ToArray();
                case JTokenType.Integer:
                    long number = (long)token;
                    return number >= int.MinValue && number <= int.MaxValue ? (object)(int)number : number;
                default:
                    return ((JValue)token).Value;
            }
        }

        private static string WriteRunner()
        {
            string path = Path.Combine(Path.GetTempPath(), "pwsh-runner-" + Process.GetCurrentProcess().Id + ".ps1");
            using (Stream resource = typeof(PowerShell).Assembly.GetManifestResourceStream("Runner.ps1"))
            using (Stream file = File.Create(path))
            {
                resource.CopyTo(file);
            }
            return path;
        }
    }
}

namespace System.Management.Automation.Runspaces
{
    using System.Net;

    public enum AuthenticationMechanism { Default, Basic, Negotiate, NegotiateWithImplicitCredential, Credssp, Digest, Kerberos }

    public sealed class WSManConnectionInfo
    {
        /// <summary>
        /// shellUri and credential are dropped; the real WSManConnectionInfo keeps them as ShellUri
        /// and Credential.
        /// </summary>
        public WSManConnectionInfo(Uri uri, string shellUri, PSCredential credential)
        {
            ConnectionUri = uri;
        }

        public Uri ConnectionUri { get; private set; }

        public AuthenticationMechanism AuthenticationMechanism { get; set; }
    }

    /// <summary>Holds no session: each Invoke runs in a process of its own.</summary>
    public sealed class Runspace
    {
        internal Runspace(WSManConnectionInfo connectionInfo)
        {
            ConnectionInfo = connectionInfo;
        }

        public WSManConnectionInfo ConnectionInfo { get; private set; }

        /// <summary>
        /// A local runspace opens at once. A WSMan runspace stands in for a WinRM server: on this
        /// machine it runs locally, any other host fails as an unreachable server does.
        /// </summary>
        public void Open()
        {
            if (ConnectionInfo != null)
            {
                string host = ConnectionInfo.ConnectionUri.Host;
                bool local = host.Equals("localhost", StringComparison.OrdinalIgnoreCase)
                    || host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                    || host.Equals(Dns.GetHostName(), StringComparison.OrdinalIgnoreCase)
                    || (IPAddress.TryParse(host.Trim('[', ']'), out IPAddress address) && IPAddress.IsLoopback(address));
                if (!local)
                {
                    throw new RuntimeException("Connecting to remote server " + host + " failed with the following error message : The WinRM client cannot complete the operation within the time specified. Check if the machine name is valid and is reachable over the network.");
                }
            }
        }

        /// <summary>
        /// An empty body, since no session is held, unlike a real runspace, whose Close releases
        /// it.
        /// </summary>
        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace()
        {
            return new Runspace(null);
        }

        public static Runspace CreateRunspace(WSManConnectionInfo connectionInfo)
        {
            return new Runspace(connectionInfo);
        }
    }
}
