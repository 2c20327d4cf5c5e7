/*
 * Exercises the helper library directly: PowershellUtils for runspaces, script execution,
 * credentials and snap-ins, and the export, schema and network helpers. Most PowerShell tests go
 * through Run, which builds a command on a local runspace unless handed one, adds name/value
 * parameter pairs and returns ExecutePowershell's success flag together with its output and error
 * text. The expected error texts show how ExecutePowershell reports results: non-terminating
 * errors and warnings as "Error : " or "Warning : " plus the message, a thrown exception as its
 * bare message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using FIM.Extensions.Common.Library;
using Microsoft.MetadirectoryServices;
using Xunit;

public class CommonLibraryTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own PowershellUtils.
    /// </summary>
    private readonly PowershellUtils utils = new PowershellUtils();

    /// <summary>
    /// parameters alternates name and value, so an odd count makes the last name read past the
    /// array and throw.
    /// </summary>
    private bool Run(string script, out List<PSObject> output, out string errorMsg, bool treatWarningsAsError = false, Runspace runspace = null, params object[] parameters)
    {
        PowerShell powershell = PowerShell.Create();
        powershell.Runspace = runspace ?? utils.OpenRunSpace(null, null, null);
        powershell.AddScript(script);
        for (int i = 0; i < parameters.Length; i += 2)
        {
            powershell.AddParameter((string)parameters[i], parameters[i + 1]);
        }
        ICollection<PSObject> results = null;
        // A non-null marker, so an assertion on errorMsg only passes if ExecutePowershell wrote
        // it.
        errorMsg = "unset";
        bool succeeded = utils.ExecutePowershell(powershell, ref results, ref errorMsg, treatWarningsAsError);
        // A null result stays null rather than becoming an empty list, which the terminating-error
        // test checks.
        output = results == null ? null : results.ToList();
        return succeeded;
    }

    [Fact]
    public void LocalScriptFromFileReturnsHashtableWithParameters()
    {
        string directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        File.WriteAllText(Path.Combine(directory, "run.PS1"),
            "param($Name, $Roles, $Enabled, $Credential) @{Greeting = \"Hi $Name\"; Roles = $Roles; Count = $Roles.Count; Enabled = $Enabled; Password = $Credential.GetNetworkCredential().Password}");
        Environment.SetEnvironmentVariable("FIM_EXTENSIONS_DIRECTORY", directory);

        string fileName = utils.resolvePSFileName("run.PS1");
        // The name is resolved against FIM_EXTENSIONS_DIRECTORY joined with a backslash, and a
        // file that is not there resolves to null.
        Assert.Equal(directory + @"\run.PS1", fileName);
        Assert.Null(utils.resolvePSFileName("missing"));

        PowerShell powershell = PowerShell.Create();
        powershell.Runspace = utils.OpenRunSpace(null, null, null);
        utils.AddScriptFromFile(fileName, ref powershell);
        powershell.AddParameter("Name", "Ann");
        // The array arrives as one parameter, so Roles.Count is 2; the credential is built from a
        // secure string and its password is read back inside the script.
        powershell.AddParameter("Roles", new[] { "a", "b" });
        powershell.AddParameter("Enabled", true);
        powershell.AddParameter("Credential", utils.CreatePSCredential("user", utils.ConvertToSecureString("s3cret")));
        string errorMsg = null;
        ICollection<PSObject> output = null;

        Assert.True(utils.ExecutePowershell(powershell, ref output, ref errorMsg));
        // A clean run leaves errorMsg untouched at null.
        Assert.Null(errorMsg);
        var table = (Hashtable)output.Single().BaseObject;
        Assert.Equal("Hi Ann", table["Greeting"]);
        Assert.Equal(new object[] { "a", "b" }, table["Roles"]);
        Assert.Equal(2, table["Count"]);
        Assert.Equal(true, table["Enabled"]);
        Assert.Equal("s3cret", table["Password"]);
    }

    [Fact]
    public void ErrorRecordFailsAndKeepsOutput()
    {
        Assert.False(Run("'partial'; Write-Error 'first'; Write-Error 'second'", out List<PSObject> output, out string errorMsg));
        // The run fails, errorMsg keeps only the last error, second, and output written before the
        // errors is still returned.
        Assert.Equal("Error : second", errorMsg);
        Assert.Equal("partial", output.Single().BaseObject);
    }

    [Fact]
    public void WarningKeepsItsTextAndFailsOnlyWhenTreatedAsError()
    {
        // A warning alone still succeeds but its text is reported; with treatWarningsAsError the
        // same warning makes the run fail.
        Assert.True(Run("Write-Warning 'careful'; 1", out List<PSObject> output, out string errorMsg));
        Assert.Equal("Warning : careful", errorMsg);
        Assert.Equal(1, output.Single().BaseObject);

        Assert.False(Run("Write-Warning 'careful'", out output, out errorMsg, treatWarningsAsError: true));
        Assert.Equal("Warning : careful", errorMsg);
    }

    [Fact]
    public void TerminatingErrorAndParseErrorFail()
    {
        Assert.False(Run("'before'; throw 'boom'", out List<PSObject> output, out string errorMsg));
        // A throw reports its message without a prefix, and the earlier output 'before' is
        // dropped.
        Assert.Equal("boom", errorMsg);
        Assert.Null(output);

        // Unfinished script text fails at parse time and reports the parser's message.
        Assert.False(Run("@{ 'a' = ", out output, out errorMsg));
        Assert.Contains("Missing statement", errorMsg);
    }

    [Fact]
    public void RemoteRunspaceUsesTheAuthenticationMechanismOnThisMachineOnly()
    {
        // The mechanism name is matched regardless of case, kerberos becoming Kerberos, and the
        // connection goes over HTTP to port 5985 at /wsman.
        Runspace runspace = utils.OpenRunSpace("localhost", "CONTOSO\\admin", utils.ConvertToSecureString("pw"), "kerberos");
        Assert.Equal(AuthenticationMechanism.Kerberos, runspace.ConnectionInfo.AuthenticationMechanism);
        Assert.Equal("http://localhost:5985/wsman", runspace.ConnectionInfo.ConnectionUri.ToString());
        Assert.True(Run("'remote'", out List<PSObject> output, out string errorMsg, runspace: runspace));
        Assert.Equal("remote", output.Single().BaseObject);

        // With no mechanism given, Default is used; an unresolvable host makes the open throw.
        Assert.Equal(AuthenticationMechanism.Default, utils.OpenRunSpace("127.0.0.1", "admin", null).ConnectionInfo.AuthenticationMechanism);
        Assert.ThrowsAny<Exception>(() => utils.OpenRunSpace("unknown-host.invalid", "admin", null, "Basic"));
    }

    [Fact]
    public void AddPluginsAsksForEachTrimmedSnapInAndReportsOneThatIsNotInstalled()
    {
        Runspace runspace = utils.OpenRunSpace(null, null, null);
        Exception error = Assert.ThrowsAny<Exception>(() => utils.AddPlugins(" SnapA, SnapB", ref runspace));
        // The leading space is trimmed, so the first name is asked for as SnapA, and a missing
        // snap-in surfaces as PowerShell's not-installed error.
        Assert.Equal("The Windows PowerShell snap-in 'SnapA' is not installed on this computer.", error.Message);
    }

    [Fact]
    public void UpdateExportHashTablesSplitsAddedAndRemovedValues()
    {
        var cs = new CSEntryChange { DN = "CN=Ann", ObjectModificationType = ObjectModificationType.Update };
        cs.AttributeChanges.Add(new AttributeChange("mail", new[] { new ValueChange("a@x", ValueModificationType.Add) }));
        // Trace: mail adds a@x; member adds g1 and deletes the integer 2, which is expected back
        // as the string "2" in removed.
        cs.AttributeChanges.Add(new AttributeChange("member", new[] { new ValueChange("g1", ValueModificationType.Add), new ValueChange(2, ValueModificationType.Delete) }));
        string modificationType = null, dn = null;
        Hashtable changed = new Hashtable(), added = new Hashtable(), removed = new Hashtable();

        new exportEntries().UpdateExportHashTables(cs, ref modificationType, ref dn, ref changed, ref added, ref removed);

        Assert.Equal("Update", modificationType);
        Assert.Equal("CN=Ann", dn);
        Assert.Equal("Update", changed["mail"]);
        Assert.Equal("Update", changed["member"]);
        Assert.Equal(new ArrayList { "a@x" }, added["mail"]);
        Assert.Equal(new ArrayList { "g1" }, added["member"]);
        Assert.Equal(new ArrayList { "2" }, removed["member"]);
        // An attribute with no deletions gets no removed entry.
        Assert.False(removed.ContainsKey("mail"));

        // An Unconfigured value change makes the whole call throw UnexpectedDataException.
        cs.AttributeChanges.Add(new AttributeChange("bad", new[] { new ValueChange("x", ValueModificationType.Unconfigured) }));
        changed = new Hashtable(); added = new Hashtable(); removed = new Hashtable();
        Assert.Throws<UnexpectedDataException>(() => new exportEntries().UpdateExportHashTables(cs, ref modificationType, ref dn, ref changed, ref added, ref removed));
    }

    [Fact]
    public void AddToSchemaFromHashTableStartsEachAttributeFresh()
    {
        var hashtable = new Hashtable
        {
            { "ObjType", "person" },
            { "Attributes", new object[] { "name=id,type=string,anchor=true", "name=mail,type=string", "name=groups,type=reference,multivalue=true,anchor=true", "name=age,type=integer", "name=photo,type=binary,multivalue=true", "name=x,type=unknown" } }
        };
        Schema schema = new Schema();

        new schemaUtils().AddToSchemaFromHashTable(hashtable, ref schema);

        SchemaType type = schema.Types.Single();
        Assert.Equal("person", type.Name);
        // Trace: id is the anchor, mail right after it is single, so no flag carries over; groups
        // asks for anchor and multivalue but comes out a non-anchor multi-valued reference; x,
        // with an unknown type, is left out.
        Assert.Equal(new[] { "id:String:anchor", "mail:String:single", "groups:Reference:multi", "age:Integer:single", "photo:Binary:multi" },
            type.Attributes.Select(a => a.Name + ":" + a.DataType + ":" + (a.IsAnchor ? "anchor" : a.IsMultiValued ? "multi" : "single")));
    }

    [Fact]
    public void PingHostAnswersForLocalhostOnly()
    {
        // An unresolvable .invalid name yields false rather than an exception.
        Assert.True(new networkUtils().pingHost("localhost"));
        Assert.False(new networkUtils().pingHost("unknown-host.invalid"));
    }
}
