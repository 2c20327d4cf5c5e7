/*
 * Runs the PowerShell activity end to end against the in-memory ResourceStore: a test builds an
 * activity with Activity and a person with Person, then Run stores a request and runs a one-step
 * sequential workflow around the activity. Results are checked in three places: the target's
 * attributes, the workflow's WorkflowDictionary, and the log text, which is read both from
 * activity.eventLogMessage and from the newest Application event log entry. The schema registered
 * in the static constructor and the resources and requests in ResourceStore are shared by every
 * test in the class, and each Run adds one more request with a random creator.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using FIMActivitiesLibrary;
using Microsoft.ResourceManagement.WebServices.WSResourceManagement;
using Microsoft.ResourceManagement.Workflow.Activities;
using Xunit;

public class ActivityTests
{
    /// <summary>
    /// Registers the Person schema that target attribute names are checked against; Nickname is not
    /// registered, which is what makes the multi-valued test's Nickname mapping fail with a logged
    /// error.
    /// </summary>
    static ActivityTests()
    {
        ResourceStore.Schemas["Person"] = new Dictionary<string, ResourcePropertyInfo>
        {
            { "FirstName", new ResourcePropertyInfo("FirstName", "String", 0, 1) },
            { "LastName", new ResourcePropertyInfo("LastName", "String", 1, 1) },
            { "DisplayName", new ResourcePropertyInfo("DisplayName", "String", 0, 1) },
            { "ProxyAddresses", new ResourcePropertyInfo("ProxyAddresses", "String", 0, -1) },
            { "Roles", new ResourcePropertyInfo("Roles", "String", 0, -1) }
        };
        // Points the event log at a new temporary directory for each test process, so
        // LastEventLogEntry reads only what these tests wrote; setting it in the static
        // constructor puts it ahead of any EventLog use in the class.
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
    }

    /// <summary>
    /// Builds an enabled activity that runs locally with every string property empty unless given,
    /// so tests differ only in script, parameter lines and update lines; both strings hold one
    /// "-Name source" mapping per line, separated by newlines.
    /// </summary>
    private static PowershellActivity Activity(string script, string parameters = "", string updates = "")
    {
        return new PowershellActivity
        {
            enableActivity = true, activityName = "Test", loggingLevel = 3, ExecutionMode = "LocalExecutionAsFimService", AuthenticationMechanism = "Default",
            PowershellCmdLetScript = script, PowershellCmdLetFile = "", powershellCmdLetPlugins = "", powershellParameters = parameters, targetUpdateParameters = updates,
            ActorID_Read = "", ActorID_Update = "", readTargetResourceIdParameter = "", updateTargetResourceIdParameter = "",
            RemoteServer = "", RemoteUser = "", RemotePassword = "", PSCredentialUserName = "", PSCredentialPassword = "", eventLogName = ""
        };
    }

    /// <summary>
    /// Each call builds a new ResourceType with the same starting values and stores it by ObjectID,
    /// which is how the activity finds and updates it through ResourceStore.
    /// </summary>
    private static ResourceType Person()
    {
        var person = new ResourceType("Person");
        person["FirstName"] = "Ann";
        person["LastName"] = "Lee";
        person["ProxyAddresses"] = new object[] { "a", "b", "c" };
        person["Roles"] = new object[] { "old" };
        ResourceStore.Resources[person.ObjectID] = person;
        return person;
    }

    /// <summary>Runs the activity for a request on the target, as the FIM Service does.</summary>
    private static SequentialWorkflow Run(PowershellActivity activity, ResourceType target, OperationType operation = OperationType.Modify, Dictionary<string, object> workflowData = null, params CreateRequestParameter[] requestParameters)
    {
        // The request carries the operation, a random creator and the target; storing it in
        // ResourceStore.Requests lets the workflow's RequestId find it, and its parameters are
        // what //RequestModify lookups read.
        var request = new RequestType { Operation = operation, Creator = Guid.NewGuid(), Target = target.ObjectID, TargetObjectType = target.ObjectType };
        request.RequestParameters.AddRange(requestParameters);
        ResourceStore.Requests[request.ObjectID] = request;
        var workflow = new SequentialWorkflow { ActorId = request.Creator, TargetId = target.ObjectID, RequestId = request.ObjectID };
        // A null workflowData becomes an empty dictionary, so no WorkflowData item exists unless a
        // test passes one.
        foreach (var entry in workflowData ?? new Dictionary<string, object>())
        {
            workflow.WorkflowDictionary.Add(entry.Key, entry.Value);
        }
        // Adding through Activities sets the activity's Parent to this workflow; without it, an
        // ActivityBind lookup from the activity would find no ancestor and throw.
        workflow.Activities.Add(activity);
        // Callers read results right after this returns and catch failures around it, so the run
        // must be finished and its exception thrown by the time Run returns.
        workflow.Run();
        return workflow;
    }

    private static string LastEventLogEntry()
    {
        using (var log = new EventLog("Application"))
        {
            // Newest entry is last; this throws if nothing has been logged yet.
            return log.Entries[log.Entries.Count - 1].Message;
        }
    }

    private static void AssertFails(PowershellActivity activity, string message, string logged)
    {
        // Each call runs on a fresh Person with a Modify request; checking the log after catching
        // the exception shows the activity writes its log before failing.
        Exception exception = Assert.ThrowsAny<Exception>(() => Run(activity, Person()));
        Assert.Contains(message, exception.Message);
        Assert.Contains(logged, LastEventLogEntry());
    }

    [Fact]
    public void ModifyRequestRunsScriptFileOnTargetAttributesAndUpdatesTarget()
    {
        string file = Path.GetTempFileName();
        // With FirstName Ann and LastName Lee passed in, the script returns @{DisplayName="Ann
        // Lee"}, which the update line writes back to the target.
        File.WriteAllText(file, "param($FirstName,$LastName) @{DisplayName=\"$FirstName $LastName\"}");
        PowershellActivity activity = Activity("", "-FirstName [//Target/FirstName]\n-LastName [//Target/LastName]", "-DisplayName [//Target/DisplayName]");
        activity.PowershellCmdLetFile = file;
        ResourceType person = Person();

        Run(activity, person);

        Assert.Equal("Ann Lee", person["DisplayName"]);
        Assert.Contains("- Reading script from file : " + file, activity.eventLogMessage);
        // The count 2 matches the two [//Target/...] lookups in the parameter lines.
        Assert.Contains("- Read 2 attribut(s) from target", activity.eventLogMessage);
        Assert.Contains("Modify Ann Lee on attribute:DisplayName", LastEventLogEntry());
    }

    [Fact]
    public void MultiValuedTargetIsReadAsArrayAndInsertedRemovedAndSet()
    {
        // Trace: Proxies arrives as the array a,b,c; inserting d gives a,b,c,d and removing
        // $Proxies[0], i.e. a, leaves b,c,d; TargetSet replaces Roles' old value with x,y;
        // Clear=$null empties FirstName; Unknown targets Nickname, which is not in the schema.
        PowershellActivity activity = Activity("param($Proxies) @{Add='d'; Del=$Proxies[0]; Set=@('x','y'); Unknown='z'; Clear=$null}",
            "-Proxies [//Target/ProxyAddresses]",
            "-Add [//TargetInsert/ProxyAddresses]\n-Del [//TargetRemove/ProxyAddresses]\n-Set [//TargetSet/Roles]\n-Unknown [//Target/Nickname]\n-Clear [//Target/FirstName]");
        ResourceType person = Person();

        Run(activity, person);

        Assert.Equal(new object[] { "b", "c", "d" }, person["ProxyAddresses"]);
        Assert.Equal(new object[] { "x", "y" }, person["Roles"]);
        Assert.Null(person["Nickname"]);
        Assert.Null(person["FirstName"]);
        // The unknown attribute is logged as an error and skipped, and the other updates are still
        // applied.
        Assert.Contains("#Error: Target attribute Nickname is missing or incorrect spelled", activity.eventLogMessage);
    }

    [Fact]
    public void ParametersResolveFromRequestWorkflowDataEnvironmentAndCredentialsAndResultGoesToWorkflowData()
    {
        Environment.SetEnvironmentVariable("FIM_TEST_VALUE", "env-in");
        // Each parameter comes from a different source; -Flag true reaches the script as a boolean
        // (printed True), the quotes around 'some text' are removed, and the "#" line is ignored.
        PowershellActivity activity = Activity("param($Wf, $Req, $EnvValue, $Cred, $Flag, $Literal, $First) @{Out = \"$Wf|$Req|$EnvValue|$($Cred.UserName)|$($Cred.GetNetworkCredential().Password)|$Flag|$Literal|$First\"}",
            "-First [//Target/FirstName]\n-Wf [//WorkflowData/Input]\n-Req [//RequestModify/Department]\n-EnvValue [//Environment/FIM_TEST_VALUE]\n-Cred [//Credentials/PSCredential]\n-Flag true\n-NameOnly\n-Literal 'some text'\n# -Ignored comment",
            "-Out [//WorkflowData/Result]\n-Out [//WorkflowData/Input]");
        // These become the PSCredential handed to the script by //Credentials/PSCredential.
        activity.PSCredentialUserName = "CONTOSO\\svc";
        activity.PSCredentialPassword = "pw";

        SequentialWorkflow workflow = Run(activity, Person(), OperationType.Modify, new Dictionary<string, object> { { "Input", "wf-in" } },
            new UpdateRequestParameter("Department", UpdateMode.Modify, "Sales"));

        // Joined in the script's order: workflow data, request value, environment value,
        // credential user, credential password, flag, literal, target first name.
        const string expected = "wf-in|Sales|env-in|CONTOSO\\svc|pw|True|some text|Ann";
        Assert.Equal(new object[] { expected }, workflow.WorkflowDictionary["Result"]);
        // Values written to workflow data are stored as arrays; Result, which is new, holds only
        // the output, while Input, which held wf-in, ends with the output followed by wf-in.
        Assert.Equal(new object[] { expected, "wf-in" }, workflow.WorkflowDictionary["Input"]);
    }

    [Fact]
    public void DisabledActivityOnlyLogs()
    {
        // The script throws if it ever runs, so a normal return shows a disabled activity skips
        // it.
        PowershellActivity activity = Activity("throw 'must not run'");
        activity.enableActivity = false;

        Run(activity, Person());

        Assert.Contains("Activity enabled : False", LastEventLogEntry());
        Assert.DoesNotContain("[Read WorkflowData from current request]", activity.eventLogMessage);
    }

    [Fact]
    public void DeleteRequestSkipsReadingTheTarget()
    {
        PowershellActivity activity = Activity("param($Target, $First) \"$Target\"", "-Target [//Operation/Target]\n-First [//Target/FirstName]");
        ResourceType person = Person();

        // On a Delete the target is not read, the script's plain string output is not a hashtable
        // and so only draws a warning, and nothing is committed.
        Run(activity, person, OperationType.Delete);

        Assert.Contains("[Delete Operation]", activity.eventLogMessage);
        Assert.DoesNotContain("[Read Target Resource]", activity.eventLogMessage);
        Assert.Contains("{Warning}, returned PSObject is not a HashTable type", activity.eventLogMessage);
        Assert.DoesNotContain("[Commit UpdateRequestParameters to resource]", activity.eventLogMessage);
    }

    [Fact]
    public void MissingScriptFailsTheWorkflowAfterLogging()
    {
        // An empty script with no file and a file path that does not exist fail with the same
        // exception text but log different causes.
        AssertFails(Activity(""), "PowerShell cmdlet script is not specified", "{Error}, Failed to read powershell script");

        PowershellActivity activity = Activity("");
        activity.PowershellCmdLetFile = "/no/such/script.ps1";
        AssertFails(activity, "PowerShell cmdlet script is not specified", "[Error], File not found");
    }

    [Fact]
    public void ScriptErrorFailsTheWorkflowAfterLogging()
    {
        // A non-terminating Write-Error still fails the workflow, and its text keeps the "Error :
        // " prefix built by ExecutePowershell.
        AssertFails(Activity("Write-Error 'bad input'"), "- Powershell execution error : Error : bad input", "[Error], Command failed to execute : Error : bad input");
    }

    [Fact]
    public void RemoteExecutionRunsOnThisMachineAndFailsForAnUnknownHost()
    {
        // A remote server of localhost opens the remote runspace on this machine; the output
        // reaches workflow data under Where.
        PowershellActivity activity = Activity("@{Out='remote'}", "", "-Out [//WorkflowData/Where]");
        activity.ExecutionMode = "RemoteExecutionAsUser";
        activity.RemoteServer = "localhost";
        activity.RemoteUser = "CONTOSO\\admin";
        activity.RemotePassword = "pw";
        activity.AuthenticationMechanism = "Negotiate";

        SequentialWorkflow workflow = Run(activity, Person());

        Assert.Equal(new object[] { "remote" }, workflow.WorkflowDictionary["Where"]);
        Assert.Contains("- Open remote runspace on server:localhost, user:CONTOSO\\admin, AuthMech = Negotiate", activity.eventLogMessage);

        activity = Activity("1");
        activity.ExecutionMode = "RemoteExecutionAsUser";
        activity.RemoteServer = "unknown-host.invalid";
        // The connection attempt is logged before it fails, so the log names the unknown host.
        AssertFails(activity, "Connecting to remote server unknown-host.invalid failed", "- Open remote runspace on server:unknown-host.invalid");
    }

    [Fact]
    public void LocalExecutionAsUserFailsWhenTheConfiguredUserCannotLogOn()
    {
        // There is no Windows logon here, so logging on as the user always fails.
        PowershellActivity activity = Activity("throw 'must not run'");
        activity.ExecutionMode = "LocalExecutionAsUser";
        // In this mode RemoteUser and RemotePassword are the account to impersonate, as the
        // expected failure message shows.
        activity.RemoteUser = "CONTOSO\\svc";
        activity.RemotePassword = "pw";

        AssertFails(activity, "- Failed to impersonate user : CONTOSO\\svc", "- Impersonate as : CONTOSO\\svc");
    }
}
