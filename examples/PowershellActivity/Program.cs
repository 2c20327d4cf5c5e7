// Example for FIMActivitiesLibrary and WebUI. It plays the FIM Portal's part: creates the activity's
// settings form, writes its HTML to PowershellActivitySettingsPart.html, fills it in and generates
// the activity from it. Then the FIM Service's: it stores a Person and a Modify request for it,
// runs a workflow holding that PowershellActivity, which runs the script file named on the command
// line, and prints the activity's log and the person's DisplayName afterwards.
// Usage: mono PowershellActivity.exe <script.ps1>
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using FIMActivitiesLibrary;
using Microsoft.IdentityManagement.WebUI.Controls;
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

        // The portal's part: create the settings form by its type name, render it, fill it in.
        var part = (ActivitySettingsPart)Activator.CreateInstance(Type.GetType("WebUI.PowershellActivitySettingsPart, WebUI"));
        using (var writer = new HtmlTextWriter(new StreamWriter("PowershellActivitySettingsPart.html")))
        {
            part.RenderControl(writer);
        }
        ((TextBox)part.FindControl("txtActivityName")).Text = "Example";
        ((TextBox)part.FindControl("txtPowershellCmdLetScript")).Text = "";
        ((TextBox)part.FindControl("txtPowershellCmdLetFile")).Text = Path.GetFullPath(args[0]);
        ((TextBox)part.FindControl("txtPowershellParameters")).Text = "-FirstName [//Target/FirstName]" + Environment.NewLine + "-LastName [//Target/LastName]";
        ((TextBox)part.FindControl("txtTargetUpdateParameters")).Text = "-DisplayName [//Target/DisplayName]";
        ((DropDownList)part.FindControl("txtLoggingLevel")).SelectedIndex = 3;
        ((DropDownList)part.FindControl("txtExecutionMode")).Text = "LocalExecutionAsFimService";

        var workflow = new SequentialWorkflow { ActorId = request.Creator, TargetId = person.ObjectID, RequestId = request.ObjectID };
        var activity = (PowershellActivity)part.GenerateActivityOnWorkflow(workflow);
        workflow.Activities.Add(activity);
        workflow.Run();

        Console.WriteLine(activity.eventLogMessage);
        Console.WriteLine("DisplayName = " + person["DisplayName"]);
    }
}
