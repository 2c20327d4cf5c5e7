/*
 * Builds the portal form for configuring a PowershellActivity and moves its values between three
 * places: the form's controls, the activity object, and an ActivitySettingsPartData bag used for
 * round trips. CreateChildControls builds a table of labelled text boxes, one check box and three
 * drop-down lists, each with a fixed ID. Every other method reaches a control only through
 * FindControl with that ID, so the controls must exist before any getter or setter runs.
 * GenerateActivityOnWorkflow and LoadActivitySettings copy values to and from the activity, and
 * PersistSettings and RestoreSettings do the same with the data bag under matching data keys.
 */
using System;
using System.Collections;
using Microsoft.IdentityManagement.WebUI.Controls;
using System.Workflow.ComponentModel;
using System.Web.UI.WebControls;
using Microsoft.ResourceManagement.Workflow.Activities;
using System.Web.UI;
using Microsoft.ResourceManagement.Workflow;
using FIMActivitiesLibrary;

namespace WebUI
{
    /// <summary>
    /// Write the custom part to create portal settings part for workflow
    /// </summary>
    class PowershellActivitySettingsPart : ActivitySettingsPart
    {
        // get the user custom input
        const string checkboxEnableActivity = "checkboxEnableActivity";
        /// <summary>
        /// Each field comes as a pair: a control ID (txt... or checkbox...) passed to FindControl,
        /// and a data key (data...) used in ActivitySettingsPartData. Changing a control ID string
        /// means the same ID must be used in CreateChildControls, because every accessor looks
        /// controls up by this string.
        /// </summary>
        const string dataEnableActivity = "dataEnableActivity";

        const string txtActivityName = "txtActivityName";
        const string dataActivityName = "dataActivityName";

        const string txtPowershellParameters = "txtPowershellParameters";
        const string dataPowershellParameters = "dataPowershellParameters";

        const string txtTargetUpdateParameters = "txtTargetUpdateParameters";
        const string dataTargetUpdateParameters = "dataTargetUpdateParameters";

        const string txtActorID_Read = "txtActorID_Read";
        const string dataActorID_Read = "dataActorID_Read";

        const string txtActorID_Update = "txtActorID_Update";
        const string dataActorID_Update = "dataActorID_Update";

        const string txtPowershellCmdLetScript = "txtPowershellCmdLetScript";
        const string dataPowershellCmdLetScript = "dataPowershellCmdLetScript";

        const string txtPowershellCmdLetFile = "txtPowershellCmdLetFile";
        const string dataPowershellCmdLetFile = "dataPowershellCmdLetFile";

        /// <summary>
        /// The string values do not follow the constant names here. Only the string matters, so
        /// renaming the constant is harmless, but changing the string would no longer match data
        /// saved under the old key.
        /// </summary>
        const string txtPowershellCmdLetPlugins = "txtPowershellPlugins";
        const string dataPowershellCmdLetPlugins = "dataPowershellPlugins";

        const string txtRemoteServer = "txtRemoteServer";
        const string dataRemoteServer = "dataRemoteServer";

        const string txtRemoteUser = "txtRemoteUser";
        const string dataRemoteUser = "dataRemoteUser";

        const string txtRemotePassword = "txtRemotePassword";
        const string dataRemotePassword = "dataRemotePassword";

        const string txtPSCredentialUserName = "txtPSCredentialUserName";
        const string dataPSCredentialUserName = "dataPSCredentialUserName";

        const string txtPSCredentialPassword = "txtPSCredentialPassword";
        const string dataPSCredentialPassword = "dataPSCredentialPassword";

        /// <summary>
        /// The values are swapped in spirit: 'txtTargetResourceIdParameter' belongs to the update
        /// field below, and the read field uses the '...ReadParameter' form.
        /// </summary>
        const string txtReadTargetResourceIdParameter = "txtTargetResourceIdReadParameter";
        const string dataReadTargetResourceIdParameter = "dataTargetResourceIdReadParameter";

        const string txtUpdateTargetResourceIdParameter = "txtTargetResourceIdParameter";
        const string dataUpdateTargetResourceIdParameter = "dataTargetResourceIdParameter";

        const string txtLoggingLevel = "txtLoggingLevel";
        const string dataLoggingLevel = "dataLoggingLevel";

        const string txteventLogName = "txteventLogName";
        const string dataeventLogName = "dataeventLogName";

        const string txtAuthenticationMechanism = "txtAuthenticationMechanism";
        const string dataAuthenticationMechanism = "dataAuthenticationMechanism";

        const string txtExecutionMode = "txtExecutionMode";
        const string dataExecutionMode = "dataExecutionMode";


        /// <summary>
        /// Loaded into the logging list in this order. The activity keeps the selected position, so
        /// levels 0 to 4 map to these entries, and reordering them would shift which entry an
        /// existing activity's stored level selects.
        /// </summary>
        static ArrayList loggingLevels = new ArrayList(new string[] { "0 - No logging", "1 - Minimum logging", "2 - Medium logging", "3 - Maximum logging", "4 - Debug" });
        static ArrayList errorRetryOption = new ArrayList(new string[] { "Create runspace", "Create runspace, Execute powershell", "Create runspace, Powershell retry response" });

        /// <summary>
        /// The item text is what the activity receives, because GenerateActivityOnWorkflow reads
        /// this list's selected text rather than its index.
        /// </summary>
        static ArrayList AuthenticationMechanisms = new ArrayList(new string[] { "Basic", "Credssp", "Default", "Digest", "Kerberos", "Negotiate", "NegotiateWithImplicitCredential" });
        static ArrayList ExecutionModes = new ArrayList(new string[] { "LocalExecutionAsFimService", "LocalExecutionAsUser", "RemoteExecutionAsUser" });
        #region ActivitySettingsPart Members
        /// <summary>
        /// Generate our custom executable activity with values from UI
        /// </summary>
        public override Activity GenerateActivityOnWorkflow(SequentialWorkflow workflow)
        {
            // ValidateInputs returns true in every case, so this null return is reached only if
            // that method is changed to reject input.
            if (!ValidateInputs())
            {
                return null;
            }

            // create our activity with configured values
            PowershellActivity activity = new PowershellActivity();
            // Every value comes from a control found by its ID, so CreateChildControls must have
            // run first. A text box the user left untouched hands over its default hint string.
            activity.enableActivity = GetCheckBox(checkboxEnableActivity);
            activity.activityName=GetText(txtActivityName);
            activity.targetUpdateParameters = GetText(txtTargetUpdateParameters);
            activity.powershellParameters = GetText(txtPowershellParameters);
            activity.ActorID_Read = GetText(txtActorID_Read);
            activity.ActorID_Update = GetText(txtActorID_Update);
            activity.PowershellCmdLetScript = GetText(txtPowershellCmdLetScript);
            activity.PowershellCmdLetFile = GetText(txtPowershellCmdLetFile);
            activity.powershellCmdLetPlugins = GetText(txtPowershellCmdLetPlugins);
            activity.RemoteServer = GetText(txtRemoteServer);
            activity.RemoteUser = GetText(txtRemoteUser);
            activity.RemotePassword = GetText(txtRemotePassword);
            activity.PSCredentialUserName = GetText(txtPSCredentialUserName);
            activity.PSCredentialPassword = GetText(txtPSCredentialPassword);
            activity.readTargetResourceIdParameter = GetText(txtReadTargetResourceIdParameter);
            activity.updateTargetResourceIdParameter = GetText(txtUpdateTargetResourceIdParameter);
            // Logging level is the only drop-down passed as an index, from 0 for '0 - No logging'
            // to 4 for '4 - Debug'. The other two lists hand over the selected item text.
            activity.loggingLevel = GetDropDownListSelectedIndex(txtLoggingLevel);
            activity.eventLogName = GetText(txteventLogName);
            activity.AuthenticationMechanism = GetDropDownListText(txtAuthenticationMechanism);
            activity.ExecutionMode = GetDropDownListText(txtExecutionMode);
            return activity;
        }

        /// <summary>
        /// Load activity settings to UI for people to update
        /// </summary>
        public override void LoadActivitySettings(Activity activity)
        {
            // load settings from dropped activity
            PowershellActivity portalSettingActivity = activity as PowershellActivity;
            // If the activity is of another type, the cast yields null and the controls keep the
            // defaults they were created with.
            if (portalSettingActivity != null)
            {
                SetCheckBox(checkboxEnableActivity, portalSettingActivity.enableActivity);
                SetText(txtActivityName, portalSettingActivity.activityName);
                SetText(txtTargetUpdateParameters, portalSettingActivity.targetUpdateParameters);
                SetText(txtUpdateTargetResourceIdParameter, portalSettingActivity.updateTargetResourceIdParameter);
                SetText(txtPowershellParameters, portalSettingActivity.powershellParameters);
                SetText(txtActorID_Read, portalSettingActivity.ActorID_Read);
                SetText(txtActorID_Update, portalSettingActivity.ActorID_Update);
                SetText(txtPowershellCmdLetScript, portalSettingActivity.PowershellCmdLetScript);
                SetText(txtPowershellCmdLetFile, portalSettingActivity.PowershellCmdLetFile);
                SetText(txtPowershellCmdLetPlugins, portalSettingActivity.powershellCmdLetPlugins);
                SetText(txtRemoteServer, portalSettingActivity.RemoteServer);
                SetText(txtRemoteUser, portalSettingActivity.RemoteUser);
                SetText(txtRemotePassword, portalSettingActivity.RemotePassword);
                SetText(txtPSCredentialUserName, portalSettingActivity.PSCredentialUserName);
                SetText(txtPSCredentialPassword, portalSettingActivity.PSCredentialPassword);
                SetText(txtReadTargetResourceIdParameter, portalSettingActivity.readTargetResourceIdParameter);
                // Restores the level by position, the same way GenerateActivityOnWorkflow stored
                // it. For example, a stored loggingLevel of 2 selects '2 - Medium logging'.
                SetDropDownListIndex(txtLoggingLevel, portalSettingActivity.loggingLevel);
                SetText(txteventLogName, portalSettingActivity.eventLogName);
                // Selects the item whose value equals the stored text, so the stored string must
                // be one of the AuthenticationMechanisms or ExecutionModes entries for a match.
                SetDropDownListText(txtAuthenticationMechanism, portalSettingActivity.AuthenticationMechanism);
                SetDropDownListText(txtExecutionMode, portalSettingActivity.ExecutionMode);
            }
        }

        /// <summary>
        /// Persist activity settings to HTML for roundtripping
        /// </summary>
        public override ActivitySettingsPartData PersistSettings()
        {
            // Captures the current control values under the data keys so that RestoreSettings can
            // refill the form. The checkbox is stored as a bool and every other field as a string.
            ActivitySettingsPartData portalSettingData = new ActivitySettingsPartData();
            portalSettingData[dataEnableActivity] = GetCheckBox(checkboxEnableActivity);
            portalSettingData[dataActivityName]=GetText(txtActivityName);
            portalSettingData[dataTargetUpdateParameters] = GetText(txtTargetUpdateParameters);
            portalSettingData[dataUpdateTargetResourceIdParameter] = GetText(txtUpdateTargetResourceIdParameter);
            portalSettingData[dataPowershellParameters] = GetText(txtPowershellParameters);
            portalSettingData[dataActorID_Read] = GetText(txtActorID_Read);
            portalSettingData[dataActorID_Update] = GetText(txtActorID_Update);
            portalSettingData[dataPowershellCmdLetScript] = GetText(txtPowershellCmdLetScript);
            portalSettingData[dataPowershellCmdLetFile] = GetText(txtPowershellCmdLetFile);
            portalSettingData[dataPowershellCmdLetPlugins] = GetText(txtPowershellCmdLetPlugins);
            portalSettingData[dataRemoteServer] = GetText(txtRemoteServer);
            portalSettingData[dataRemoteUser] = GetText(txtRemoteUser);
            portalSettingData[dataRemotePassword] = GetText(txtRemotePassword);
            portalSettingData[dataPSCredentialUserName] = GetText(txtPSCredentialUserName);
            portalSettingData[dataPSCredentialPassword] = GetText(txtPSCredentialPassword);
            portalSettingData[dataReadTargetResourceIdParameter] = GetText(txtReadTargetResourceIdParameter);
            // Unlike the activity, which keeps the logging level as an index, the round-trip data
            // keeps the item text, such as '3 - Maximum logging'. RestoreSettings selects it back
            // by text, so these two paths must change together.
            portalSettingData[dataLoggingLevel] = GetDropDownListText(txtLoggingLevel);
            portalSettingData[dataeventLogName] = GetText(txteventLogName);
            portalSettingData[dataAuthenticationMechanism] = GetDropDownListText(txtAuthenticationMechanism);
            portalSettingData[dataExecutionMode] = GetDropDownListText(txtExecutionMode);
            return portalSettingData;
        }

        /// <summary>
        /// Restore UI settings for people to edit
        /// </summary>
        public override void RestoreSettings(ActivitySettingsPartData data)
        {
            // The casts below must match the types PersistSettings wrote: bool for the checkbox
            // and string for every other key.
            if (data != null)
            {
                SetCheckBox(checkboxEnableActivity, (bool)data[dataEnableActivity]);
                SetText(txtActivityName, (string)data[dataActivityName]);
                SetText(txtTargetUpdateParameters, (string)data[dataTargetUpdateParameters]);
                SetText(txtReadTargetResourceIdParameter, (string)data[dataReadTargetResourceIdParameter]);
                SetText(txtUpdateTargetResourceIdParameter, (string)data[dataUpdateTargetResourceIdParameter]);
                SetText(txtPowershellParameters, (string)data[dataPowershellParameters]);
                SetText(txtActorID_Read, (string)data[dataActorID_Read]);
                SetText(txtActorID_Update, (string)data[dataActorID_Update]);
                SetText(txtPowershellCmdLetScript, (string)data[dataPowershellCmdLetScript]);
                SetText(txtPowershellCmdLetFile, (string)data[dataPowershellCmdLetFile]);
                SetText(txtPowershellCmdLetPlugins, (string)data[dataPowershellCmdLetPlugins]);
                SetText(txtRemoteServer, (string)data[dataRemoteServer]);
                SetText(txtRemoteUser, (string)data[dataRemoteUser]);
                SetText(txtRemotePassword, (string)data[dataRemotePassword]);
                SetText(txtPSCredentialUserName, (string)data[dataPSCredentialUserName]);
                SetText(txtPSCredentialPassword, (string)data[dataPSCredentialPassword]);
                SetDropDownListText(txtLoggingLevel, (string)data[dataLoggingLevel]);
                SetText(txteventLogName, (string)data[dataeventLogName]);
                SetDropDownListText(txtAuthenticationMechanism, (string)data[dataAuthenticationMechanism]);
                SetDropDownListText(txtExecutionMode, (string)data[dataExecutionMode]);
            }
        }

        /// <summary>
        /// Set read only mode of all fields
        /// </summary>
        public override void SwitchMode(ActivitySettingsPartMode mode)
        {
            // Only View mode locks the fields; any other mode leaves them editable.
            bool readOnly = mode == ActivitySettingsPartMode.View;
            // Text boxes are set read-only so their values stay visible. The check box and
            // drop-down lists have no ReadOnly option, so the statements after this list disable
            // them instead.
            SetTextBoxReadOnlyOption(txtActivityName, readOnly);
            SetTextBoxReadOnlyOption(txtTargetUpdateParameters, readOnly);
            SetTextBoxReadOnlyOption(txtReadTargetResourceIdParameter, readOnly);
            SetTextBoxReadOnlyOption(txtUpdateTargetResourceIdParameter, readOnly);
            SetTextBoxReadOnlyOption(txtPowershellParameters, readOnly);
            SetTextBoxReadOnlyOption(txtActorID_Read, readOnly);
            SetTextBoxReadOnlyOption(txtActorID_Update, readOnly);
            SetTextBoxReadOnlyOption(txtPowershellCmdLetScript, readOnly);
            SetTextBoxReadOnlyOption(txtPowershellCmdLetFile, readOnly);
            SetTextBoxReadOnlyOption(txtPowershellCmdLetPlugins, readOnly);
            SetTextBoxReadOnlyOption(txtRemoteServer, readOnly);
            SetTextBoxReadOnlyOption(txtRemoteUser, readOnly);
            SetTextBoxReadOnlyOption(txtRemotePassword, readOnly);
            SetTextBoxReadOnlyOption(txtPSCredentialUserName, readOnly);
            SetTextBoxReadOnlyOption(txtPSCredentialPassword, readOnly);
            SetTextBoxReadOnlyOption(txteventLogName, readOnly);
            ((CheckBox)this.FindControl(checkboxEnableActivity)).Enabled = !readOnly;
            ((DropDownList)this.FindControl(txtExecutionMode)).Enabled = !readOnly;
            ((DropDownList)this.FindControl(txtAuthenticationMechanism)).Enabled = !readOnly;
            ((DropDownList)this.FindControl(txtLoggingLevel)).Enabled = !readOnly;
        }

        /// <summary>
        /// Get the title of the settings window
        /// </summary>
        public override string Title
        {
            get
            {
                return "Velvovan Powershell Activity Configuration";
            }
        }

        /// <summary>
        /// Check to make sure the user input values are valid
        /// </summary>
        public override bool ValidateInputs()
        {
            // no need to validate, just return true
            return true;
        }
        #endregion

        #region Controls
        /// <summary>
        /// Render our child controls
        /// </summary>
        protected override void CreateChildControls()
        {
            // set up the table
            Table table = new Table();
            table.Width = Unit.Percentage(100);
            table.BorderWidth = 0;
            table.CellPadding = 2;

            // Row order here is the order the form shows. The checkbox starts checked, so a new
            // activity is enabled unless the user clears the box or stored settings override it.
            table.Rows.Add(AddCheckBox("Enable Activity", checkboxEnableActivity, 20, true, "Enables the execution of activity."));
            table.Rows.Add(AddTableRowTextBox("Activity name", txtActivityName, 400, 100, false, myDefaultValues.activityName, false, myToolTip.activityName));
            table.Rows.Add(AddTableRowTextBox("Read ActorID parameter", txtActorID_Read, 400, 100, false, myDefaultValues.readResourceActorID, false, myToolTip.readResourceActorIDParameter));
            table.Rows.Add(AddTableRowTextBox("Read Target ResourceID parameter", txtReadTargetResourceIdParameter, 400, 100, false, myDefaultValues.readResourceIDParameter, false, myToolTip.readResourceIDParameter));
            table.Rows.Add(AddDropdownList("Execution Mode", txtExecutionMode, 400, ExecutionModes));
            table.Rows.Add(AddTableRowTextBox("Remote server", txtRemoteServer, 400, 100, false, myDefaultValues.remoteServerName, false, myToolTip.remoteServerName));
            table.Rows.Add(AddTableRowTextBox("Remote User Name", txtRemoteUser, 400, 100, false, myDefaultValues.RemoteUser, false, myDefaultValues.RemoteUser));
            // Password rows pass no default text and set hideText, so the box starts empty and
            // masks what is typed.
            table.Rows.Add(AddTableRowTextBox("Remote User Password", txtRemotePassword, 400, 100, false, null, true, myToolTip.RemotePassword));
            table.Rows.Add(AddTableRowTextBox("PSCredential User Name", txtPSCredentialUserName, 400, 100, false, myDefaultValues.PSCredentialUsername, false, myDefaultValues.PSCredentialUsername));
            table.Rows.Add(AddTableRowTextBox("PSCredential User Password", txtPSCredentialPassword, 400, 100, false, null, true, myToolTip.PSCredentialPassword));
            table.Rows.Add(AddDropdownList("AuthenticationMechanism", txtAuthenticationMechanism, 400, AuthenticationMechanisms));
            table.Rows.Add(AddTableRowTextBox("Powershell script file", txtPowershellCmdLetFile, 400, 100, false, myDefaultValues.powershellCmdLetFile, false, myToolTip.powershellCmdLetFile));
            // '/n' markers in the sample script become real line breaks here. With maxLength 500,
            // the multi-line box gets Math.Min(6, 560 / 60), which is 6 visible rows.
            table.Rows.Add(AddTableRowTextBox("Powershell script text", txtPowershellCmdLetScript, 400, 500, true, myDefaultValues.powershellCmdLetScript.Replace("/n", Environment.NewLine), false, myToolTip.powershellCmdLetScript));
            table.Rows.Add(AddTableRowTextBox("Powershell script plugins", txtPowershellCmdLetPlugins, 400, 100, false, myDefaultValues.powershellCmdLetPlugins, false, myToolTip.powershellCmdLetPlugins));
            table.Rows.Add(AddTableRowTextBox("Powershell parameters", txtPowershellParameters, 400, 500, true, myDefaultValues.powershellParameters, false, myToolTip.powershellParameters));
            table.Rows.Add(AddTableRowTextBox("Update ActorID parameter", txtActorID_Update, 400, 100, false, myDefaultValues.updateResourceActorID, false, myToolTip.updateResourceActorIDParameter));
            table.Rows.Add(AddTableRowTextBox("Update Target ResourceID parameter", txtUpdateTargetResourceIdParameter, 400, 100, false, myDefaultValues.updateResourceID, false, myToolTip.updateResourceIDParameter));
            table.Rows.Add(AddTableRowTextBox("Update Attribute Parameters", txtTargetUpdateParameters, 400, 500, true, myDefaultValues.updateResourceAttributeParameters, false, myToolTip.updateResourceAttributeParameters));
            table.Rows.Add(AddDropdownList("Logging level", txtLoggingLevel, 400, loggingLevels));
            table.Rows.Add(AddTableRowTextBox("Eventlog Name", txteventLogName, 400, 100, false, myDefaultValues.eventLogName, false, myToolTip.eventLogName));

            

            // Add table to our child controls
            this.Controls.Add(table);

            // render base controls
            base.CreateChildControls();
        }

        /// <summary>
        /// Add checkbox table row
        /// </summary>
        private TableRow AddCheckBox(string labelText, string controlID, int width, bool value, string toolTip)
        {
            // Builds a two-cell row with the label on the left and the checkbox on the right. The
            // checkbox gets the control ID so that GetCheckBox and SetCheckBox can find it.
            TableRow row = new TableRow();
            TableCell cellLabel = new TableCell();
            TableCell cellContent = new TableCell();
            Label label = new Label();
            CheckBox checkBox = new CheckBox();

            // add the tooltip
            if (toolTip != null)
            {
                // The tooltip goes on the content cell rather than on the checkbox itself.
                cellContent.ToolTip = toolTip;
            }

            // set up the first cell, the lable with control name
            cellLabel.HorizontalAlign = HorizontalAlign.Left;
            label.Text = labelText;
            label.CssClass = LabelCssClass;
            cellLabel.Controls.Add(label);

            //Create Checkbox and put in cell" 
            checkBox.ID = controlID;
            checkBox.CssClass = TextBoxCssClass;
            checkBox.Checked = value;
            checkBox.Width = width;
            cellContent.Controls.Add(checkBox);

            row.Cells.Add(cellLabel);
            row.Cells.Add(cellContent);

            return row;
        }

        /// <summary>
        /// Add textbox table row
        /// </summary>
        private TableRow AddTableRowTextBox(string labelText, string controlID, int width, int maxLength, bool multiLine, string defaultValue, bool hideText, string toolTip)
        {
            // Builds a label cell and a text box cell. The box's ID is the key that GetText,
            // SetText and SetTextBoxReadOnlyOption later pass to FindControl.
            TableRow row = new TableRow();
            TableCell cellLabel = new TableCell();
            TableCell cellText = new TableCell();
            Label label = new Label();
            TextBox textBox = new TextBox();

            if (!string.IsNullOrEmpty(toolTip))
            {
                textBox.ToolTip = toolTip;
            }
            // Password mode is set before the multi-line check below, so a row with both flags
            // would end up multi-line and unmasked.
            if (hideText)
            {
                textBox.TextMode = TextBoxMode.Password;
                // A password box renders no value of its own: render the stored one so that a post back keeps it
                textBox.PreRender += (sender, e) => textBox.Attributes["value"] = textBox.Text;
            }
                

            label.Text = labelText;
            label.CssClass = LabelCssClass;
            cellLabel.Controls.Add(label);

            textBox.ID = controlID;
            textBox.CssClass = TextBoxCssClass;
            // A null or empty default leaves the box blank, which is how the password rows start.
            if (!string.IsNullOrEmpty(defaultValue))
            {
                textBox.Text = defaultValue;
            }
            // ASP.NET applies MaxLength only to single-line boxes. For the multi-line rows, the
            // value instead drives the row count below.
            textBox.MaxLength = maxLength;
            textBox.Width = width;

            if (multiLine)
            {
                textBox.TextMode = TextBoxMode.MultiLine;
                // Adds one row per 60 characters of allowance, counting from a base of one row,
                // and caps the total at 6. For example, maxLength 100 gives 160 / 60 = 2 rows,
                // while 500 gives 9, which is capped to 6.
                textBox.Rows = Math.Min(6, (maxLength + 60) / 60);
                textBox.Wrap = true;
            }
            cellText.Controls.Add(textBox);

            row.Cells.Add(cellLabel);
            row.Cells.Add(cellText);

            return row;
        }

        /// <summary>
        /// Add dropdown list table row
        /// </summary>
        private TableRow AddDropdownList(string labelText, string controlID, int width, ArrayList values)
        {
            // Fills the list in the given order and preselects the first item. An untouched list
            // therefore yields 'Basic', 'LocalExecutionAsFimService' or '0 - No logging'.
            TableRow row = new TableRow();
            TableCell cellLabel = new TableCell();
            TableCell cellText = new TableCell();
            Label label = new Label();
            DropDownList dropDownList = new DropDownList();

            label.Text = labelText;
            label.CssClass = LabelCssClass;
            cellLabel.Controls.Add(label);

            dropDownList.ID = controlID;
            dropDownList.CssClass = TextBoxCssClass;

            dropDownList.Width = width;

            foreach (string item in values)
            {
                // Adding a plain string sets both the item's text and its value to that string,
                // which is what lets the Text-based getters and setters work on display text.
                dropDownList.Items.Add(item);
            }
            dropDownList.SelectedIndex = 0;
            cellText.Controls.Add(dropDownList);

            row.Cells.Add(cellLabel);
            row.Cells.Add(cellText);

            return row;
        }

        /// <summary>
        /// Get text from text box
        /// </summary>
        private string GetText(string textBoxID)
        {
            // The ?? operator turns a null Text into an empty string, so the activity and the
            // stored data receive '' rather than null.
            TextBox textBox = (TextBox)this.FindControl(textBoxID);
            return textBox.Text ?? string.Empty;
        }

        /// <summary>
        /// Set text to text box
        /// </summary>
        private void SetText(string textBoxID, string text)
        {
            TextBox textBox = (TextBox)this.FindControl(textBoxID);
            if (textBox != null)
            {
                textBox.Text = text;
            }
            else
            {
                textBox.Text = "";
            }
        }

        private bool GetCheckBox(string CheckBoxID)
        {
            // After a post back this returns the user's choice; otherwise it returns the value
            // last set by AddCheckBox or SetCheckBox.
            CheckBox checkBox = (CheckBox)this.FindControl(CheckBoxID);
            return checkBox.Checked;
        }

        private void SetCheckBox(string CheckBoxID, bool Checked)
        {
            CheckBox checkBox = (CheckBox)this.FindControl(CheckBoxID);
            if (checkBox != null)
            {
                checkBox.Checked=Checked;
            }
            else
            {
                checkBox.Checked = false;
            }
        }

        /// <summary>
        /// Set read only mode of a text box
        /// </summary>
        private void SetTextBoxReadOnlyOption(string textBoxID, bool readOnly)
        {
            TextBox textBox = (TextBox)this.FindControl(textBoxID);
            textBox.ReadOnly = readOnly;
        }

        /// <summary>
        /// Get text from dropdown list
        /// </summary>
        private string GetDropDownListText(string textBoxID)
        {
            DropDownList dropDownList = (DropDownList)this.FindControl(textBoxID);
            // Returns the selected item's value, which equals its display text because
            // AddDropdownList adds plain strings.
            return dropDownList.Text;
        }

        /// <summary>
        /// Get list index from dropdown list
        /// </summary>
        private int GetDropDownListSelectedIndex(string textBoxID)
        {
            DropDownList dropDownList = (DropDownList)this.FindControl(textBoxID);
            // Returns -1 only when nothing is selected. AddDropdownList preselects index 0, so a
            // freshly built list gives 0.
            return dropDownList.SelectedIndex;
        }

        /// <summary>
        /// Set text to dropdown list
        /// </summary>
        private void SetDropDownListText(string textBoxID, string text)
        {
            DropDownList dropDownList = (DropDownList)this.FindControl(textBoxID);
            if (dropDownList != null)
            {
                // Setting Text selects the item whose value matches.
                dropDownList.Text = text;
            }
            else
            {
                dropDownList.Text = "";
            }
        }
        /// <summary>
        /// Set list index to dropdown list
        /// </summary>
        private void SetDropDownListIndex(string textBoxID, int index)
        {
            DropDownList dropDownList = (DropDownList)this.FindControl(textBoxID);
            if (dropDownList != null)
            {
                // DropDownList accepts only an index within its item count, which is 0 to 4 for
                // the logging list.
                dropDownList.SelectedIndex = index;
            }
        }
        #endregion
    }
}
