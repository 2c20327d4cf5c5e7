// Example for FIMActivitiesLibrary: plays the FIM Service's part. It stores a Person and a Modify
// request for it, runs a workflow holding a PowershellActivity that runs the script file named on
// the command line, and prints the activity's log and the person's DisplayName afterwards.
// Usage: mono PowershellActivity.exe <script.ps1>
using System;
using System.Collections.Generic;
using System.IO;
using FIMActivitiesLibrary;
using Microsoft.ResourceManagement.WebServices.WSResourceManagement;
using Microsoft.ResourceManagement.Workflow.Activities;

static class Program
{
    static void Main(string[] args)
    {
        ResourceStore.Schemas["Person"] = new Dictionary<string, ResourcePropertyInfo>
        {
            { "FirstName", new ResourcePropertyInfo("FirstName", "String", 0, 1) },
            { "LastName", new ResourcePropertyInfo("LastName", "String", 0, 1) },
            { "DisplayName", new ResourcePropertyInfo("DisplayName", "String", 0, 1) }
        };
        var person = new ResourceType("Person");
        person["FirstName"] = "Ann";
        person["LastName"] = "Lee";
        ResourceStore.Resources[person.ObjectID] = person;
        var request = new RequestType { Operation = OperationType.Modify, Creator = Guid.NewGuid(), Target = person.ObjectID, TargetObjectType = "Person" };
        ResourceStore.Requests[request.ObjectID] = request;

        var activity = new PowershellActivity
        {
            enableActivity = true,
            activityName = "Example",
            PowershellCmdLetScript = "",
            PowershellCmdLetFile = Path.GetFullPath(args[0]),
            powershellCmdLetPlugins = "",
            powershellParameters = "-FirstName [//Target/FirstName]" + Environment.NewLine + "-LastName [//Target/LastName]",
            targetUpdateParameters = "-DisplayName [//Target/DisplayName]",
            ActorID_Read = "",
            ActorID_Update = "",
            readTargetResourceIdParameter = "",
            updateTargetResourceIdParameter = "",
            RemoteServer = "",
            RemoteUser = "",
            RemotePassword = "",
            PSCredentialUserName = "",
            PSCredentialPassword = "",
            loggingLevel = 3,
            eventLogName = "",
            ExecutionMode = "LocalExecutionAsFimService",
            AuthenticationMechanism = "Default"
        };
        var workflow = new SequentialWorkflow { ActorId = request.Creator, TargetId = person.ObjectID, RequestId = request.ObjectID };
        workflow.Activities.Add(activity);
        workflow.Run();

        Console.WriteLine(activity.eventLogMessage);
        Console.WriteLine("DisplayName = " + person["DisplayName"]);
    }
}
