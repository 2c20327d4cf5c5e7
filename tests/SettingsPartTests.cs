/*
 * Tests the portal's settings form for the PowerShell activity, created from the WebUI assembly by
 * type name. Tests fill each text box with "<id> value" and set the check box and lists to
 * non-default choices, then check the values survive three round trips: form to activity and back
 * through GenerateActivityOnWorkflow and LoadActivitySettings, PersistSettings into
 * RestoreSettings, and rendering inside a page. Other tests parse the rendered HTML to compare
 * defaults and tooltips with the WebUI constants, and check that View mode makes each text box
 * read-only.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using FIMActivitiesLibrary;
using Microsoft.IdentityManagement.WebUI.Controls;
using Xunit;

public class SettingsPartTests
{
    // Each text box of the form and the activity property it sets.
    private static readonly string[][] textFields =
    {
        new[] { "txtActivityName", "activityName" }, new[] { "txtTargetUpdateParameters", "targetUpdateParameters" },
        new[] { "txtPowershellParameters", "powershellParameters" }, new[] { "txtActorID_Read", "ActorID_Read" },
        new[] { "txtActorID_Update", "ActorID_Update" }, new[] { "txtPowershellCmdLetScript", "PowershellCmdLetScript" },
        new[] { "txtPowershellCmdLetFile", "PowershellCmdLetFile" }, new[] { "txtPowershellPlugins", "powershellCmdLetPlugins" },
        new[] { "txtRemoteServer", "RemoteServer" }, new[] { "txtRemoteUser", "RemoteUser" }, new[] { "txtRemotePassword", "RemotePassword" },
        new[] { "txtPSCredentialUserName", "PSCredentialUserName" }, new[] { "txtPSCredentialPassword", "PSCredentialPassword" },
        new[] { "txtTargetResourceIdReadParameter", "readTargetResourceIdParameter" }, new[] { "txtTargetResourceIdParameter", "updateTargetResourceIdParameter" },
        new[] { "txteventLogName", "eventLogName" }
    };

    /// <summary>The portal's page, without its server form.</summary>
    private class PortalPage : Page
    {
        /// <summary>
        /// Rendering a form control outside a server form throws by default in ASP.NET; overriding
        /// this lets the part render in a bare page.
        /// </summary>
        public override void VerifyRenderingInServerForm(Control control) { }
    }

    /// <summary>The form, created by its type name as the portal does.</summary>
    private static ActivitySettingsPart Part()
    {
        // Type.GetType returns null if WebUI cannot be loaded, and CreateInstance then throws.
        return (ActivitySettingsPart)Activator.CreateInstance(Type.GetType("WebUI.PowershellActivitySettingsPart, WebUI"));
    }

    private static string Constant(string type, string name)
    {
        // Reads a public static string field from a WebUI type by reflection.
        return (string)Type.GetType("WebUI." + type + ", WebUI").GetField(name).GetValue(null);
    }

    private static T Field<T>(ActivitySettingsPart part, string id) where T : Control
    {
        return (T)part.FindControl(id);
    }

    /// <summary>Fills every field with a value of its own and generates the activity.</summary>
    private static PowershellActivity FilledIn(ActivitySettingsPart part)
    {
        foreach (string[] field in textFields)
        {
            // Giving each box a value built from its own id lets every activity property be
            // matched back to exactly one box.
            Field<TextBox>(part, field[0]).Text = field[0] + " value";
        }
        // Each choice differs from the form's default, e.g. the check box renders checked, so a
        // value that is not carried over is caught.
        Field<CheckBox>(part, "checkboxEnableActivity").Checked = false;
        Field<DropDownList>(part, "txtLoggingLevel").SelectedIndex = 2;
        Field<DropDownList>(part, "txtAuthenticationMechanism").Text = "Kerberos";
        // Setting a list's Text selects the item with that value.
        Field<DropDownList>(part, "txtExecutionMode").Text = "RemoteExecutionAsUser";
        return (PowershellActivity)part.GenerateActivityOnWorkflow(null);
    }

    private static void AssertFilledIn(ActivitySettingsPart part)
    {
        foreach (string[] field in textFields)
        {
            Assert.Equal(field[0] + " value", Field<TextBox>(part, field[0]).Text);
        }
        Assert.False(Field<CheckBox>(part, "checkboxEnableActivity").Checked);
        Assert.Equal(2, Field<DropDownList>(part, "txtLoggingLevel").SelectedIndex);
        Assert.Equal("Kerberos", Field<DropDownList>(part, "txtAuthenticationMechanism").Text);
        Assert.Equal("RemoteExecutionAsUser", Field<DropDownList>(part, "txtExecutionMode").Text);
    }

    [Fact]
    public void RenderedFormHoldsEveryFieldWithDefaultAndTooltip()
    {
        var html = new StringWriter();
        Part().RenderControl(new HtmlTextWriter(html));
        // The markup is parsed as XML, so the rendered form must be well-formed.
        XElement[] elements = XDocument.Parse(html.ToString()).Descendants().ToArray();
        Func<string, XElement> byId = id => elements.Single(e => (string)e.Attribute("id") == id);

        // Each entry is the box id, its default constant in myDefaultValues and its tooltip
        // constant in myToolTip; null means the box shows no default, or that its tooltip is the
        // default text itself.
        foreach (var field in new[]
        {
            new[] { "txtActivityName", "activityName", "activityName" }, new[] { "txtActorID_Read", "readResourceActorID", "readResourceActorIDParameter" },
            new[] { "txtTargetResourceIdReadParameter", "readResourceIDParameter", "readResourceIDParameter" }, new[] { "txtRemoteServer", "remoteServerName", "remoteServerName" },
            new[] { "txtRemoteUser", "RemoteUser", null }, new[] { "txtRemotePassword", null, "RemotePassword" },
            new[] { "txtPSCredentialUserName", "PSCredentialUsername", null }, new[] { "txtPSCredentialPassword", null, "PSCredentialPassword" },
            new[] { "txtPowershellCmdLetFile", "powershellCmdLetFile", "powershellCmdLetFile" }, new[] { "txtPowershellCmdLetScript", "powershellCmdLetScript", "powershellCmdLetScript" },
            new[] { "txtPowershellPlugins", "powershellCmdLetPlugins", "powershellCmdLetPlugins" }, new[] { "txtPowershellParameters", "powershellParameters", "powershellParameters" },
            new[] { "txtActorID_Update", "updateResourceActorID", "updateResourceActorIDParameter" }, new[] { "txtTargetResourceIdParameter", "updateResourceID", "updateResourceIDParameter" },
            new[] { "txtTargetUpdateParameters", "updateResourceAttributeParameters", "updateResourceAttributeParameters" }, new[] { "txteventLogName", "eventLogName", "eventLogName" }
        })
        {
            XElement box = byId(field[0]);
            // Multi-line boxes are textareas whose content starts after leading whitespace, and
            // single-line boxes carry their text in the value attribute.
            string text = box.Name == "textarea" ? box.Value.TrimStart() : (string)box.Attribute("value");
            // Defaults write line breaks as /n, so they are turned into real newlines before
            // comparing.
            string defaultText = field[1] == null ? null : Constant("myDefaultValues", field[1]).Replace("/n", Environment.NewLine);
            Assert.Equal(defaultText, text);
            Assert.Equal(field[2] == null ? defaultText : Constant("myToolTip", field[2]), (string)box.Attribute("title"));
        }
        Assert.Equal("checked", (string)byId("checkboxEnableActivity").Attribute("checked"));
        Assert.Equal(new[] { "0 - No logging", "1 - Minimum logging", "2 - Medium logging", "3 - Maximum logging", "4 - Debug" }, byId("txtLoggingLevel").Elements().Select(e => e.Value));
        Assert.Equal(new[] { "Basic", "Credssp", "Default", "Digest", "Kerberos", "Negotiate", "NegotiateWithImplicitCredential" }, byId("txtAuthenticationMechanism").Elements().Select(e => e.Value));
        Assert.Equal(new[] { "LocalExecutionAsFimService", "LocalExecutionAsUser", "RemoteExecutionAsUser" }, byId("txtExecutionMode").Elements().Select(e => e.Value));
    }

    [Fact]
    public void GenerateActivityOnWorkflowCarriesEveryFieldAndLoadActivitySettingsBringsThemBack()
    {
        PowershellActivity activity = FilledIn(Part());

        foreach (string[] field in textFields)
        {
            // Reads each activity property named in textFields and expects the value of its paired
            // box.
            Assert.Equal(field[0] + " value", typeof(PowershellActivity).GetProperty(field[1]).GetValue(activity));
        }
        Assert.False(activity.enableActivity);
        Assert.Equal(2, activity.loggingLevel);
        Assert.Equal("Kerberos", activity.AuthenticationMechanism);
        Assert.Equal("RemoteExecutionAsUser", activity.ExecutionMode);

        ActivitySettingsPart part = Part();
        // A fresh form loaded from the activity must show the same values that generated it.
        part.LoadActivitySettings(activity);
        AssertFilledIn(part);

        // The portal shows the loaded form in its page; the password boxes must hold their values to post them back.
        var page = new PortalPage();
        page.Controls.Add(part);
        var html = new StringWriter();
        // A dummy request and a response writing to the StringWriter run the page's full life
        // cycle so the form renders as the portal would show it.
        page.ProcessRequest(new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(html)));
        XElement[] inputs = XDocument.Parse(html.ToString()).Descendants("input").ToArray();
        foreach (string id in new[] { "txtRemotePassword", "txtPSCredentialPassword" })
        {
            // The part was added without an ID and gets ctl00, which prefixes the ids of its
            // controls.
            Assert.Equal(id + " value", (string)inputs.Single(e => (string)e.Attribute("id") == "ctl00_" + id).Attribute("value"));
        }
    }

    [Fact]
    public void PersistedSettingsRestoreIntoAFreshForm()
    {
        ActivitySettingsPart filled = Part();
        // Only the filled-in form is needed here; the activity it returns is ignored.
        FilledIn(filled);

        ActivitySettingsPart part = Part();
        part.RestoreSettings(filled.PersistSettings());
        AssertFilledIn(part);
    }

    [Fact]
    public void ViewModeMakesEveryTextBoxReadOnly()
    {
        ActivitySettingsPart part = Part();
        // Every text box in textFields must become read-only, none left editable.
        part.SwitchMode(ActivitySettingsPartMode.View);
        Assert.All(textFields, field => Assert.True(Field<TextBox>(part, field[0]).ReadOnly));
    }
}
