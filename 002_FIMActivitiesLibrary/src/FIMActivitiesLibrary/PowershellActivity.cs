/*
 * Runs a configurable PowerShell script as one step of a FIM Resource Management workflow, and can
 * write the values the script returns back to a resource or to WorkflowData. The activity tree
 * built by InitializeComponent runs the ExecuteCode handlers in a fixed order: start the log,
 * fetch the current request, load WorkflowData into requestDictionary, optionally read the target
 * resource, resolve [//...] references, load the script, run it with resolved parameters, then
 * turn the returned Hashtable into update parameters for the update activity. Handlers share state
 * only through dependency properties, so each step relies on the earlier ones having filled them.
 * Log text builds up in eventLogMessage and is flushed to the event log at the end, before thrown
 * errors, and after each step at logging level 4.
 */
using FIM.Extensions.Common.Library;
using Microsoft.ResourceManagement.Workflow.Activities;
using Microsoft.ResourceManagement.WebServices.WSResourceManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.Activities.Rules;

namespace FIMActivitiesLibrary
{
    public partial class PowershellActivity : SequenceActivity
    {
        /// <summary>
        /// Builds the child activity tree, its property bindings and its rule-condition branches,
        /// so the handlers below run in the order the designer code lays out.
        /// </summary>
        public PowershellActivity()
        {
            // Must run before anything else touches the child activities, because the ActivityBind
            // objects created here link the child read, update and current-request activities to
            // the dependency properties declared below.
            InitializeComponent();
        }

        // Regular expressions used to find guids and parameter references
        private Regex guidRegEx = new Regex("^*[a-fA-F0-9]{8}-[a-fA-F0-9]{4}-[a-fA-F0-9]{4}-[a-fA-F0-9]{4}-[a-fA-F0-9]{12}", RegexOptions.CultureInvariant);
        /// <summary>
        /// Matches bracketed references written in the parameter text, such as
        /// "[//Target/Manager]": a '[' and a '/', then a run of letters, digits, underscores,
        /// slashes, hyphens or quote characters, then ']'. Spaces and dots are not in the set, so
        /// "[//Target/Display Name]" does not match and is passed through as literal text.
        /// </summary>
        private Regex parameterRegEx = new Regex("\\x5B/[a-öA-Ö0-9_\\x2F\\x2D\\x22\\x27]*\\x5D", RegexOptions.CultureInvariant);

        // Workfow activity parameters
        #region Parameters 
        // Parameters used by readResourceActivity1
        public static DependencyProperty readResourceActivity1_ActorId1Property = DependencyProperty.Register("readResourceActivity1_ActorId1", typeof(System.Guid), typeof(PowershellActivity));
        /// <summary>
        /// Actor used by readResourceActivity1, linked to it through activitybind4 in
        /// InitializeComponent. initReadResource sets it to the workflow ActorId and then lets
        /// ActorID_Read override it.
        /// </summary>
        [CategoryAttribute("Parameters")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public System.Guid readResourceActivity1_ActorId1
        {
            get { return ((System.Guid)(base.GetValue(PowershellActivity.readResourceActivity1_ActorId1Property))); }
            set { base.SetValue(PowershellActivity.readResourceActivity1_ActorId1Property, value); }
        }

        public static DependencyProperty readResourceActivity1_Resource1Property = DependencyProperty.Register("readResourceActivity1_Resource1", typeof(Microsoft.ResourceManagement.WebServices.WSResourceManagement.ResourceType), typeof(PowershellActivity));
        /// <summary>
        /// Receives the resource read by readResourceActivity1 through its binding. It stays null
        /// when the read branch is skipped, and loggReadTargetTime, resolveParameterValues and
        /// initUpdateTargetActivity all check for null before using it.
        /// </summary>
        [CategoryAttribute("Parameters")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public Microsoft.ResourceManagement.WebServices.WSResourceManagement.ResourceType readResourceActivity1_Resource1
        {
            get { return ((Microsoft.ResourceManagement.WebServices.WSResourceManagement.ResourceType)(base.GetValue(PowershellActivity.readResourceActivity1_Resource1Property))); }
            set { base.SetValue(PowershellActivity.readResourceActivity1_Resource1Property, value); }
        }

        public static DependencyProperty readResourceActivity1_ResourceId1Property = DependencyProperty.Register("readResourceActivity1_ResourceId1", typeof(System.Guid), typeof(PowershellActivity));
        /// <summary>
        /// Resource to read. initReadResource starts from the workflow TargetId and replaces it
        /// only when readTargetResourceIdParameter resolves to a GUID.
        /// </summary>
        [CategoryAttribute("Parameters")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public System.Guid readResourceActivity1_ResourceId1
        {
            get { return ((System.Guid)(base.GetValue(PowershellActivity.readResourceActivity1_ResourceId1Property))); }
            set { base.SetValue(PowershellActivity.readResourceActivity1_ResourceId1Property, value); }
        }

        public static DependencyProperty readResourceActivity1_SelectionAttributes1Property = DependencyProperty.Register("readResourceActivity1_SelectionAttributes1", typeof(System.String[]), typeof(PowershellActivity));
        /// <summary>
        /// Attribute names that readResourceActivity1 fetches. initReadResource fills it from the
        /// [//Target/...] and [//TargetModify/...] references found in powershellParameters.
        /// </summary>
        [CategoryAttribute("Parameters")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public System.String[] readResourceActivity1_SelectionAttributes1
        {
            get { return ((System.String[])(base.GetValue(PowershellActivity.readResourceActivity1_SelectionAttributes1Property))); }
            set { base.SetValue(PowershellActivity.readResourceActivity1_SelectionAttributes1Property, value); }
        }
        
        // Parameters used by updateResourceActivity1
        public static DependencyProperty updateResourceActivity1_ActorId1Property = DependencyProperty.Register("updateResourceActivity1_ActorId1", typeof(System.Guid), typeof(PowershellActivity));
        /// <summary>
        /// Actor used by updateResourceActivity1. initUpdateTargetActivity sets it to the workflow
        /// ActorId unless ActorID_Update resolves to another GUID.
        /// </summary>
        [CategoryAttribute("Parameters")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public System.Guid updateResourceActivity1_ActorId1
        {
            get { return ((System.Guid)(base.GetValue(PowershellActivity.updateResourceActivity1_ActorId1Property))); }
            set { base.SetValue(PowershellActivity.updateResourceActivity1_ActorId1Property, value); }
        }

        public static DependencyProperty updateResourceActivity1_ApplyAuthorizationPolicy1Property = DependencyProperty.Register("updateResourceActivity1_ApplyAuthorizationPolicy1", typeof(System.Boolean), typeof(PowershellActivity));
        [CategoryAttribute("Parameters")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public System.Boolean updateResourceActivity1_ApplyAuthorizationPolicy1
        {
            get { return ((System.Boolean)(base.GetValue(PowershellActivity.updateResourceActivity1_ApplyAuthorizationPolicy1Property))); }
            set { base.SetValue(PowershellActivity.updateResourceActivity1_ApplyAuthorizationPolicy1Property, value); }
        }

        public static DependencyProperty updateResourceActivity1_ResourceId1Property = DependencyProperty.Register("updateResourceActivity1_ResourceId1", typeof(System.Guid), typeof(PowershellActivity));
        /// <summary>
        /// Resource that updateResourceActivity1 changes. It defaults to the workflow TargetId and
        /// can be redirected by updateTargetResourceIdParameter.
        /// </summary>
        [CategoryAttribute("Parameters")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public System.Guid updateResourceActivity1_ResourceId1
        {
            get { return ((System.Guid)(base.GetValue(PowershellActivity.updateResourceActivity1_ResourceId1Property))); }
            set { base.SetValue(PowershellActivity.updateResourceActivity1_ResourceId1Property, value); }
        }

        public static DependencyProperty updateResourceActivity1_UpdateParameters1Property = DependencyProperty.Register("updateResourceActivity1_UpdateParameters1", typeof(Microsoft.ResourceManagement.WebServices.WSResourceManagement.UpdateRequestParameter[]), typeof(PowershellActivity));
        /// <summary>
        /// Update list handed to updateResourceActivity1. initUpdateTargetActivity assigns it only
        /// when at least one UpdateRequestParameter was built; otherwise it keeps whatever value it
        /// already held.
        /// </summary>
        [CategoryAttribute("Parameters")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public Microsoft.ResourceManagement.WebServices.WSResourceManagement.UpdateRequestParameter[] updateResourceActivity1_UpdateParameters1
        {
            get { return ((Microsoft.ResourceManagement.WebServices.WSResourceManagement.UpdateRequestParameter[])(base.GetValue(PowershellActivity.updateResourceActivity1_UpdateParameters1Property))); }
            set { base.SetValue(PowershellActivity.updateResourceActivity1_UpdateParameters1Property, value); }
        }
        
        // Parameters used by currentRequestActivity1
        public static DependencyProperty currentRequestActivity1_CurrentRequest1Property = DependencyProperty.Register("currentRequestActivity1_CurrentRequest1", typeof(Microsoft.ResourceManagement.WebServices.WSResourceManagement.RequestType), typeof(PowershellActivity));
        /// <summary>
        /// Filled by currentRequestActivity1, the first child in the enabled branch.
        /// initReadWorkflowData and resolveParameterValues read Operation, Creator, Target and the
        /// request parameters from it, so it must be populated before they run.
        /// </summary>
        [CategoryAttribute("Misc")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public Microsoft.ResourceManagement.WebServices.WSResourceManagement.RequestType currentRequestActivity1_CurrentRequest1
        {
            get { return ((Microsoft.ResourceManagement.WebServices.WSResourceManagement.RequestType)(base.GetValue(PowershellActivity.currentRequestActivity1_CurrentRequest1Property))); }
            set { base.SetValue(PowershellActivity.currentRequestActivity1_CurrentRequest1Property, value); }
        }
        
        // Config values including values from web.config...
        public static DependencyProperty PSCredentialUserNameProperty = DependencyProperty.Register("PSCredentialUserName", typeof(String), typeof(PowershellActivity));
        /// <summary>
        /// User name for the PSCredential object built when a parameter line has the value
        /// [//Credentials/PSCredential].
        /// </summary>
        [DescriptionAttribute("PSCredentialUserName")]
        [CategoryAttribute("PSCredentialUserName Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string PSCredentialUserName
        {
            get { return (string)base.GetValue(PowershellActivity.PSCredentialUserNameProperty); }
            set { base.SetValue(PowershellActivity.PSCredentialUserNameProperty, value); }
        }

        public static DependencyProperty PSCredentialPasswordProperty = DependencyProperty.Register("PSCredentialPassword", typeof(String), typeof(PowershellActivity));
        /// <summary>
        /// Converted to a read-only SecureString only when a parameter line asks for
        /// [//Credentials/PSCredential].
        /// </summary>
        [DescriptionAttribute("PSCredentialPassword")]
        [CategoryAttribute("PSCredentialPassword Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string PSCredentialPassword
        {
            get { return (string)base.GetValue(PowershellActivity.PSCredentialPasswordProperty); }
            set { base.SetValue(PowershellActivity.PSCredentialPasswordProperty, value); }
        }

        public static DependencyProperty ExecutionModeProperty = DependencyProperty.Register("ExecutionMode", typeof(String), typeof(PowershellActivity));
        /// <summary>
        /// Compared with exact, case-sensitive equality against "LocalExecutionAsFimService",
        /// "LocalExecutionAsUser" and "RemoteExecutionAsUser". Any other value neither opens a
        /// runspace nor impersonates anyone. The value is also copied into requestDictionary under
        /// [//Config/ExecutionMode].
        /// </summary>
        [DescriptionAttribute("ExecutionMode")]
        [CategoryAttribute("ExecutionMode Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string ExecutionMode
        {
            get { return (string)base.GetValue(PowershellActivity.ExecutionModeProperty); }
            set { base.SetValue(PowershellActivity.ExecutionModeProperty, value); }
        }

        public static DependencyProperty AuthenticationMechanismProperty = DependencyProperty.Register("AuthenticationMechanism", typeof(String), typeof(PowershellActivity));
        /// <summary>
        /// Passed unchanged to PowershellUtils.OpenRunSpace for remote runspaces, and stored under
        /// [//Config/AuthenticationMechanism].
        /// </summary>
        [DescriptionAttribute("AuthenticationMechanism")]
        [CategoryAttribute("AuthenticationMechanism Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string AuthenticationMechanism
        {
            get { return (string)base.GetValue(PowershellActivity.AuthenticationMechanismProperty); }
            set { base.SetValue(PowershellActivity.AuthenticationMechanismProperty, value); }
        }

        public static DependencyProperty powershellCmdLetPluginsProperty = DependencyProperty.Register("powershellCmdLetPlugins", typeof(String), typeof(PowershellActivity));
        /// <summary>
        /// When it is a valid text line, it is handed to PowershellUtils.AddPlugins after the
        /// session is created and is exposed as [//Config/CmdLetPlugins].
        /// </summary>
        [DescriptionAttribute("powershellCmdLetPlugins")]
        [CategoryAttribute("powershellCmdLetPlugins Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string powershellCmdLetPlugins
        {
            get { return (string)base.GetValue(PowershellActivity.powershellCmdLetPluginsProperty); }
            set { base.SetValue(PowershellActivity.powershellCmdLetPluginsProperty, value); }
        }

        public static DependencyProperty enableActivityProperty = DependencyProperty.Register("enableActivity", typeof(bool), typeof(PowershellActivity));
        /// <summary>
        /// Logged by InitWorkflowActivity. Whether the enabled branch runs is decided by the
        /// IsEnabled rule condition attached in InitializeComponent.
        /// </summary>
        [DescriptionAttribute("enableActivity")]
        [CategoryAttribute("enableActivity Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool enableActivity
        {
            get { return (bool)base.GetValue(PowershellActivity.enableActivityProperty); }
            set { base.SetValue(PowershellActivity.enableActivityProperty, value); }
        }

        public static DependencyProperty activityNameProperty = DependencyProperty.Register("activityName", typeof(String), typeof(PowershellActivity));
        /// <summary>
        /// Appended to the fixed source prefix to form the event source name, for example
        /// "FIM.Powershell.Activity.Sync" for the name "Sync". It is also exposed as
        /// [//Config/ActivityName].
        /// </summary>
        [DescriptionAttribute("activityName")]
        [CategoryAttribute("activityName Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string activityName
        {
            get { return (string)base.GetValue(PowershellActivity.activityNameProperty); }
            set { base.SetValue(PowershellActivity.activityNameProperty, value); }
        }

        public static DependencyProperty powershellParametersProperty = DependencyProperty.Register("powershellParameters", typeof(String), typeof(PowershellActivity));
        /// <summary>
        /// Newline-separated lines such as "-Name [//Target/DisplayName]". The text is scanned
        /// three times: initReadResource collects target attributes to read, resolveParameterValues
        /// fills requestDictionary, and executePowershell turns each line into a PowerShell
        /// parameter.
        /// </summary>
        [DescriptionAttribute("powershellParameters")]
        [CategoryAttribute("powershellParameters Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string powershellParameters
        {
            get { return (string)base.GetValue(PowershellActivity.powershellParametersProperty); }
            set { base.SetValue(PowershellActivity.powershellParametersProperty, value); }
        }

        public static DependencyProperty targetUpdateParametersProperty = DependencyProperty.Register("targetUpdateParameters", typeof(String), typeof(PowershellActivity));
        /// <summary>
        /// Newline-separated lines of the form "-HashKey [//Type/Attribute]". Each line maps a key
        /// of the Hashtable returned by the script to an update mode and an attribute (or a
        /// WorkflowData entry) in initUpdateTargetActivity.
        /// </summary>
        [DescriptionAttribute("targetUpdateParameters")]
        [CategoryAttribute("targetUpdateParameters Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string targetUpdateParameters
        {
            get { return (string)base.GetValue(PowershellActivity.targetUpdateParametersProperty); }
            set { base.SetValue(PowershellActivity.targetUpdateParametersProperty, value); }
        }

        public static DependencyProperty ActorID_ReadProperty = DependencyProperty.Register("ActorID_Read", typeof(String), typeof(PowershellActivity));
        /// <summary>
        /// Either a GUID or a requestDictionary key whose first value holds a GUID. When neither
        /// resolves, the read actor stays the workflow ActorId.
        /// </summary>
        [DescriptionAttribute("ActorID_Read")]
        [CategoryAttribute("ActorID_Read Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string ActorID_Read
        {
            get { return (string)base.GetValue(PowershellActivity.ActorID_ReadProperty); }
            set { base.SetValue(PowershellActivity.ActorID_ReadProperty, value); }
        }

        public static DependencyProperty ActorID_UpdateProperty = DependencyProperty.Register("ActorID_Update", typeof(String), typeof(PowershellActivity));
        /// <summary>
        /// Resolved like ActorID_Read. When it starts with "[//target/" (any case), it is also
        /// appended to the scanned parameter text so the attribute gets read and resolved before
        /// initUpdateTargetActivity needs it.
        /// </summary>
        [DescriptionAttribute("ActorID_Update")]
        [CategoryAttribute("ActorID_Update Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string ActorID_Update
        {
            get { return (string)base.GetValue(PowershellActivity.ActorID_UpdateProperty); }
            set { base.SetValue(PowershellActivity.ActorID_UpdateProperty, value); }
        }

        public static DependencyProperty PowershellCmdLetFileProperty = DependencyProperty.Register("PowershellCmdLetFile", typeof(String), typeof(PowershellActivity));
        /// <summary>
        /// Script file path. It is used only when PowershellCmdLetScript is not a valid text line.
        /// </summary>
        [DescriptionAttribute("PowershellCmdLetFile")]
        [CategoryAttribute("PowershellCmdLetFile Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string PowershellCmdLetFile
        {
            get { return (string)base.GetValue(PowershellActivity.PowershellCmdLetFileProperty); }
            set { base.SetValue(PowershellActivity.PowershellCmdLetFileProperty, value); }
        }

        public static DependencyProperty PowershellCmdLetScriptProperty = DependencyProperty.Register("PowershellCmdLetScript", typeof(String), typeof(PowershellActivity));
        /// <summary>
        /// Inline script text. It takes precedence over PowershellCmdLetFile whenever it passes
        /// IsValidTextLine.
        /// </summary>
        [DescriptionAttribute("PowershellCmdLetScript")]
        [CategoryAttribute("PowershellCmdLetScript Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string PowershellCmdLetScript
        {
            get { return (string)base.GetValue(PowershellActivity.PowershellCmdLetScriptProperty); }
            set { base.SetValue(PowershellActivity.PowershellCmdLetScriptProperty, value); }
        }

        public static DependencyProperty RemoteServerProperty = DependencyProperty.Register("RemoteServer", typeof(String), typeof(PowershellActivity));
        /// <summary>
        /// Selects a remote runspace in RemoteExecutionAsUser mode when it is a valid text line;
        /// otherwise a local runspace is opened. It is also exposed as [//Config/RemoteServer].
        /// </summary>
        [DescriptionAttribute("RemoteServer")]
        [CategoryAttribute("RemoteServer Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string RemoteServer
        {
            get { return (string)base.GetValue(PowershellActivity.RemoteServerProperty); }
            set { base.SetValue(PowershellActivity.RemoteServerProperty, value); }
        }

        public static DependencyProperty RemoteUserProperty = DependencyProperty.Register("RemoteUser", typeof(String), typeof(PowershellActivity));
        [DescriptionAttribute("RemoteUser")]
        [CategoryAttribute("RemoteUser Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string RemoteUser
        {
            get { return (string)base.GetValue(PowershellActivity.RemoteUserProperty); }
            set { base.SetValue(PowershellActivity.RemoteUserProperty, value); }
        }
        public static DependencyProperty RemotePasswordProperty = DependencyProperty.Register("RemotePassword", typeof(String), typeof(PowershellActivity));
        /// <summary>
        /// Used for LogonUser impersonation and for the remote runspace. In requestDictionary it
        /// appears only as "{Is specified}" in the logged dump.
        /// </summary>
        [DescriptionAttribute("RemotePassword")]
        [CategoryAttribute("RemotePassword Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string RemotePassword
        {
            get { return (string)base.GetValue(PowershellActivity.RemotePasswordProperty); }
            set { base.SetValue(PowershellActivity.RemotePasswordProperty, value); }
        }

        // Workflow Parameters
        public static DependencyProperty readTargetResourceIdParameterProperty = DependencyProperty.Register("readTargetResourceIdParameter", typeof(String), typeof(PowershellActivity));
        /// <summary>
        /// GUID or requestDictionary key that picks the resource to read; left as the workflow
        /// TargetId when it does not resolve.
        /// </summary>
        [DescriptionAttribute("readTargetResourceIdParameter")]
        [CategoryAttribute("readTargetResourceIdParameter Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string readTargetResourceIdParameter
        {
            get { return (string)base.GetValue(PowershellActivity.readTargetResourceIdParameterProperty); }
            set { base.SetValue(PowershellActivity.readTargetResourceIdParameterProperty, value); }
        }

        public static DependencyProperty updateTargetResourceIdParameterProperty = DependencyProperty.Register("updateTargetResourceIdParameter", typeof(String), typeof(PowershellActivity));
        /// <summary>
        /// GUID or requestDictionary key that picks the resource to update; left as the workflow
        /// TargetId when it does not resolve.
        /// </summary>
        [DescriptionAttribute("updateTargetResourceIdParameter")]
        [CategoryAttribute("updateTargetResourceIdParameter Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string updateTargetResourceIdParameter
        {
            get { return (string)base.GetValue(PowershellActivity.updateTargetResourceIdParameterProperty); }
            set { base.SetValue(PowershellActivity.updateTargetResourceIdParameterProperty, value); }
        }

        public static DependencyProperty loggingLevelProperty = DependencyProperty.Register("loggingLevel", typeof(int), typeof(PowershellActivity));
        /// <summary>
        /// Verbosity threshold compared against each message's required level. 0 suppresses all
        /// event log writes, and 4 or more also flushes the buffer at the end of most steps and
        /// dumps the resource properties.
        /// </summary>
        [DescriptionAttribute("loggingLevel")]
        [CategoryAttribute("loggingLevel Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int loggingLevel
        {
            get { return (int)base.GetValue(PowershellActivity.loggingLevelProperty); }
            set { base.SetValue(PowershellActivity.loggingLevelProperty, value); }
        }

        public static DependencyProperty eventLogNameProperty = DependencyProperty.Register("eventLogName", typeof(string), typeof(PowershellActivity));
        /// <summary>
        /// Custom event log to write to. WriteToEventLog uses it only when the log and the full
        /// source already exist, and falls back to the source's registered log otherwise.
        /// </summary>
        [DescriptionAttribute("eventLogName")]
        [CategoryAttribute("eventLogName Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public String eventLogName
        {
            get { return (string)base.GetValue(PowershellActivity.eventLogNameProperty); }
            set { base.SetValue(PowershellActivity.eventLogNameProperty, value); }
        }

        public static DependencyProperty executeReadTargetResourceProperty = DependencyProperty.Register("executeReadTargetResource", typeof(bool), typeof(PowershellActivity));
        /// <summary>
        /// Set by initReadWorkflowData to true for every operation except Delete.
        /// </summary>
        [DescriptionAttribute("executeReadTargetResource")]
        [CategoryAttribute("executeReadTargetResource Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool executeReadTargetResource
        {
            get { return (bool)base.GetValue(PowershellActivity.executeReadTargetResourceProperty); }
            set { base.SetValue(PowershellActivity.executeReadTargetResourceProperty, value); }
        }

        public static DependencyProperty resultHashTableProperty = DependencyProperty.Register("resultHashTable", typeof(Hashtable), typeof(PowershellActivity));
        /// <summary>
        /// First Hashtable emitted by the script. initUpdateTargetActivity looks up the keys of
        /// targetUpdateParameters in it; it is set to null when the script produces no output at
        /// all.
        /// </summary>
        [DescriptionAttribute("resultHashTable")]
        [CategoryAttribute("resultHashTable Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Hashtable resultHashTable
        {
            get { return (Hashtable)base.GetValue(PowershellActivity.resultHashTableProperty); }
            set { base.SetValue(PowershellActivity.resultHashTableProperty, value); }
        }

        public static DependencyProperty powershellRunSpaceProperty = DependencyProperty.Register("powershellRunSpace", typeof(System.Management.Automation.Runspaces.Runspace), typeof(PowershellActivity));
        [DescriptionAttribute("powershellRunSpace")]
        [CategoryAttribute("powershellRunSpace Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public System.Management.Automation.Runspaces.Runspace powershellRunSpace
        {
            get { return (Runspace)base.GetValue(PowershellActivity.powershellRunSpaceProperty); }
            set { base.SetValue(PowershellActivity.powershellRunSpaceProperty, value); }
        }

        public static DependencyProperty executePowershellScriptProperty = DependencyProperty.Register("executePowershellScript", typeof(string), typeof(PowershellActivity));
        /// <summary>
        /// Script text chosen by getPowershellCmdLetScript and added to the PowerShell session in
        /// executePowershell.
        /// </summary>
        [DescriptionAttribute("executePowershellScript")]
        [CategoryAttribute("executePowershellScript Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string executePowershellScript
        {
            get { return (string)base.GetValue(PowershellActivity.executePowershellScriptProperty); }
            set { base.SetValue(PowershellActivity.executePowershellScriptProperty, value); }
        }

        public static DependencyProperty ActionStartTimeProperty = DependencyProperty.Register("ActionStartTime", typeof(DateTime), typeof(PowershellActivity));
        /// <summary>
        /// Shared stopwatch start. Each timed step overwrites it just before the work it measures,
        /// for example initReadResource sets it and loggReadTargetTime subtracts it after
        /// readResourceActivity1 has run.
        /// </summary>
        [DescriptionAttribute("ActionStartTime")]
        [CategoryAttribute("ActionStartTime Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DateTime ActionStartTime
        {
            get { return (DateTime)base.GetValue(PowershellActivity.ActionStartTimeProperty); }
            set { base.SetValue(PowershellActivity.ActionStartTimeProperty, value); }
        }

        public static DependencyProperty workFlowStartTimeProperty = DependencyProperty.Register("workFlowStartTime", typeof(DateTime), typeof(PowershellActivity));
        /// <summary>
        /// Captured once by InitWorkflowActivity when the activity starts.
        /// </summary>
        [DescriptionAttribute("workFlowStartTime")]
        [CategoryAttribute("workFlowStartTime Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DateTime workFlowStartTime
        {
            get { return (DateTime)base.GetValue(PowershellActivity.workFlowStartTimeProperty); }
            set { base.SetValue(PowershellActivity.workFlowStartTimeProperty, value); }
        }

        public static DependencyProperty eventLogMessageProperty = DependencyProperty.Register("eventLogMessage", typeof(string), typeof(PowershellActivity));
        /// <summary>
        /// In-memory log buffer that AddEventLogMessage appends to. WriteToEventLog never clears
        /// it, so every write, including level-4 debug flushes, carries all text gathered since
        /// InitWorkflowActivity reset it.
        /// </summary>
        [DescriptionAttribute("eventLogMessage")]
        [CategoryAttribute("eventLogMessage Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string eventLogMessage
        {
            get { return (string)base.GetValue(PowershellActivity.eventLogMessageProperty); }
            set { base.SetValue(PowershellActivity.eventLogMessageProperty, value); }
        }

        /// <summary>
        /// Maps full reference text, for example "[//WorkflowData/Dept]", to an ArrayList of string
        /// values, which may include null. Lookups use the default case-sensitive comparer, so a
        /// reference must be written with the same casing as its key.
        /// </summary>
        public static DependencyProperty requestDictionaryProperty = DependencyProperty.Register("requestDictionary", typeof(Dictionary<string,ArrayList>), typeof(PowershellActivity));
        [DescriptionAttribute("requestDictionary")]
        [CategoryAttribute("requestDictionary Category")]
        [BrowsableAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Dictionary<string,ArrayList> requestDictionary
        {
            get { return (Dictionary<string,ArrayList>)base.GetValue(PowershellActivity.requestDictionaryProperty); }
            set { base.SetValue(PowershellActivity.requestDictionaryProperty, value); }
        }
       
        #endregion

        // eventLog name
        private static string eventLogSource = "FIM.Powershell.Activity";

        /// <summary>
        /// Append a message to the collected event log text if the logging level permits
        /// </summary>
        /// <param name="messageText"></param>
        /// <param name="requiredLogLevel"></param>
        public void AddEventLogMessage(string messageText, int requiredLogLevel)
        {
            // A message is kept only when loggingLevel reaches its required level. With
            // loggingLevel 2, a level-3 message is dropped and a level-0 message is kept. Null or
            // empty text is ignored, which lets callers pass optional configuration values
            // directly.
            if ((loggingLevel >= requiredLogLevel) && (!String.IsNullOrEmpty(messageText)))
            {
                // Logg message to global variable before sending to eventlog
                eventLogMessage = eventLogMessage + messageText + Environment.NewLine;
            }
        }

        #region requestDictionary related methods
        /// <summary>
        /// Appends value to the list stored under key, creating the list on first use. Duplicates
        /// are kept and insertion order is preserved: two calls with "a" then "b" give ["a","b"].
        /// Null values are stored as list entries.
        /// </summary>
        private void UpdateDictionary(string key, string value)
        {
            // Failures, such as requestDictionary not yet created by initReadWorkflowData, are
            // logged at level 1 and swallowed, so resolution carries on with the value missing.
            try
            {
                ArrayList valueList = new ArrayList();
                if (!requestDictionary.ContainsKey(key))
                {
                    valueList.Add(value);
                    // Add data to in memory dictionary
                    requestDictionary.Add(key, valueList);
                }
                else
                {
                    // The list created above is discarded here; the existing list is fetched and
                    // re-added under the same key with the new value at its end.
                    requestDictionary.TryGetValue(key, out valueList);
                    requestDictionary.Remove(key);
                    valueList.Add(value);
                    // Add data to in memory dictionary
                    requestDictionary.Add(key, valueList);
                }
            }
            catch (Exception exception)
            {
                AddEventLogMessage("#Error, Failed to update request dictionary : " + exception.Message,1);
            }
        }

        /// <summary>
        /// Returns the dictionary's own list for an exact key match, which can be empty or hold
        /// several values. When the key is absent, TryGetValue sets the out variable to null, so
        /// the method returns null after logging. Callers read element 0 as the primary value.
        /// </summary>
        private ArrayList ResolveRequestParameter(string unresolvedParameter)
        {
            ArrayList valueList = new ArrayList();
            try
            {
                if (requestDictionary.TryGetValue(unresolvedParameter, out valueList))
                {
                    if (valueList.Count > 0)
                    {
                        AddEventLogMessage("- Resolved '" + unresolvedParameter + "' value(s) from request parameters",3);
                        // The per-value dump is guarded separately so that values are not
                        // enumerated when they would be filtered out anyway.
                        if (loggingLevel >= 3)
                            foreach (string valueText in valueList)
                                AddEventLogMessage(" '" + valueText + "'",3);
                    }
                }
                else
                    AddEventLogMessage("! No values was resolved from '" + unresolvedParameter + "' request parameters",3);

                return valueList;
            }
            catch (Exception exception)
            {
                // Only an exception reaches this point; the method then logs the unresolved name
                // and returns null.
                AddEventLogMessage("Error, Failed to resolve request dictionary : " + exception.Message,1);
            }
            AddEventLogMessage("! Unable to resolve '" + unresolvedParameter + "' from request parameters",2);
            return null;
        }
        /// <summary>
        /// Treats null, empty text and lines beginning with ', ;, # or // as absent or commented
        /// out. The text is not trimmed, so " #x" with a leading space counts as valid.
        /// </summary>
        public bool IsValidTextLine(string text)
        {

            if (String.IsNullOrEmpty(text))
                return false;

            if (text.StartsWith("\'")
                || text.StartsWith(";")
                || text.StartsWith("#")
                || text.StartsWith("//"))
                return false;

            return true;
        }

        /// <summary>
        /// Overwrites GuidRef only on success, so callers pre-load it with the workflow default.
        /// Text matching the GUID pattern is used directly; otherwise it is treated as a
        /// requestDictionary key and the first stored value is tested against the same pattern. For
        /// example, "[//WorkflowData/ManagerId]" holding a GUID string yields that GUID.
        /// </summary>
        private void ResolveActorTargetID(string UnresolvedID, ref Guid GuidRef)
        {
            string guidText = null;
            string guidMatchText = null;
            ArrayList valueList = new ArrayList();

            // Empty or commented-out configuration means "use the default", so nothing is
            // resolved.
            if (!IsValidTextLine(UnresolvedID))
            {
                AddEventLogMessage("- Unable to resolve '" + UnresolvedID + "', defaulting to current : " + GuidRef.ToString(),3);
                return;
            }
                

            guidMatchText = guidRegEx.Match(UnresolvedID).Value;
            // Try to resolve guid incase guid is specified
            if (!String.IsNullOrEmpty(guidMatchText))
            {
                GuidRef = new System.Guid(guidMatchText);
                guidText = guidMatchText;
                AddEventLogMessage("- Specified by GUID : " + GuidRef.ToString(),3);
            }
            else
            {
                // Try to resolve guid from the request parameters by name
                valueList = ResolveRequestParameter(UnresolvedID);
                if (valueList != null && valueList.Count > 0)
                {
                    // Only the first value of a multi-valued entry is considered; later values are
                    // ignored for ID resolution.
                    guidText = guidRegEx.Match(valueList[0].ToString()).Value;
                }
                
                // check if guid was resolved from the request parameters
                if (!String.IsNullOrEmpty(guidText))
                {
                    GuidRef = new System.Guid(guidText);
                    AddEventLogMessage("- Resolved '" + UnresolvedID + "' to resource guid : " + GuidRef.ToString(),3);
                }
                else
                    AddEventLogMessage("- Unable to resolve guid from '" + UnresolvedID + "', Defaulting to current : " + GuidRef.ToString(),3);
            }

        }
        #endregion
        // Initiate Workflow config
        private void InitWorkflowActivity_ExecuteCode(object sender, EventArgs e)
        {
            // First child of the sequence. Resetting the buffer here makes every later flush start
            // from this step's header.
            workFlowStartTime = DateTime.Now;
            eventLogMessage = "";

            AddEventLogMessage("[Workflow configuration information]",1);
            AddEventLogMessage("Powershell Activity Name : " + activityName,1);
            AddEventLogMessage("Logging level : " + loggingLevel.ToString(),1);
            AddEventLogMessage("Activity enabled : " + enableActivity.ToString(),1);
        }
        // Initiate Read WorkflowData from request and create inmemory dictionary
        private void initReadWorkflowData_ExecuteCode(object sender, EventArgs e)
        {
            // Create inmemory dictionary for values resolved from request
            requestDictionary = new Dictionary<string,ArrayList>();

            // The raw parameter configuration is logged at level 2, before any references are
            // resolved.
            AddEventLogMessage(Environment.NewLine + "[Configured powershell parameters]",2);
            AddEventLogMessage(powershellParameters,2);

            AddEventLogMessage(Environment.NewLine + "[Read WorkflowData from current request]",1);
            // Get parent workflow
            SequentialWorkflow owner;
            // WorkflowDictionary and the target and actor IDs come from the containing
            // SequentialWorkflow, so this activity cannot run outside one.
            if (!SequentialWorkflow.TryGetContainingWorkflow(this, out owner))
                throw new InvalidOperationException("Could not get parent workflow!");

            // Feed Key/Value pairs from WorkFlowData to requestDictionary
            if (owner.WorkflowDictionary.Count > 0)
            {
                AddEventLogMessage("- Found " + owner.WorkflowDictionary.Count + " WorkFlowData entrys to fetch",1);
                // Array and ArrayList values are flattened so that each element becomes its own
                // dictionary value. For example, WorkflowData "Groups" = {"a","b"} gives
                // "[//WorkflowData/Groups]" → ["a","b"]. Any other object is stored through
                // ToString.
                foreach (KeyValuePair<string, Object> wfData in owner.WorkflowDictionary)
                {
                    ArrayList splitWFData = new ArrayList();

                    if (wfData.Value is Array)
                        splitWFData.AddRange((Array)wfData.Value);
                    else if (wfData.Value is ArrayList)
                        splitWFData.AddRange((ArrayList)wfData.Value);
                    else
                        splitWFData.Add(wfData.Value);

                    // Add each entry to request dictionary
                    foreach (Object wfDataObj in splitWFData)
                    {
                        AddEventLogMessage("- Add requestParameter [//WorkflowData/" + wfData.Key + "] = " + wfDataObj.ToString(),2);
                        UpdateDictionary("[//WorkflowData/" + wfData.Key + "]", wfDataObj.ToString());
                    }
                }
            }
            else
                AddEventLogMessage("- No WorkFlowData found in the request",2);

            // If operation is delete do not process ActorID_Read or readResourceActivity1. 
            if (currentRequestActivity1_CurrentRequest1.Operation != OperationType.Delete)
                executeReadTargetResource = true;
            else
                executeReadTargetResource = false;

            // Debug-level flush. WriteToEventLog is called directly here, outside the normal
            // end-of-sequence write.
            if (loggingLevel >= 4)
            {
                AddEventLogMessage("[Debug], Exit : initReadWorkflowData_ExecuteCode",0);
                WriteToEventLog_ExecuteCode(sender, e);
            }
        }
        /// <summary>
        /// Runs only in the non-Delete branch, before readResourceActivity1. It prepares the read
        /// target, the actor and the attribute list that the read activity consumes through its
        /// bindings.
        /// </summary>
        private void initReadResource_ExecuteCode(object sender, EventArgs e)
        {
            // Get parent workflow
            SequentialWorkflow owner;
            if (!SequentialWorkflow.TryGetContainingWorkflow(this, out owner))
                throw new InvalidProgramException();

            AddEventLogMessage(Environment.NewLine + "[Resolve Read Target ResourceID]",3);
            // Defaults to the workflow target and is then handed by ref to ResolveActorTargetID,
            // which replaces it only when a GUID is resolved.
            readResourceActivity1_ResourceId1 = owner.TargetId;
            Guid readResourceId = readResourceActivity1_ResourceId1;
            ResolveActorTargetID(readTargetResourceIdParameter, ref readResourceId);
            readResourceActivity1_ResourceId1 = readResourceId;

            // Resolve target ActorID  on read
            AddEventLogMessage(Environment.NewLine + "[Resolve Read Target ActorID]",3);
            // Same default-then-override pattern for the actor used by the read.
            readResourceActivity1_ActorId1 = owner.ActorId;
            Guid readActorId = readResourceActivity1_ActorId1;
            ResolveActorTargetID(ActorID_Read, ref readActorId);
            readResourceActivity1_ActorId1 = readActorId;
            
            AddEventLogMessage(Environment.NewLine + "[Read Target Resource]",1);
            // create list to insert attributes to read from target
            List<string> attributesToRead = new List<string>();
            // The scan works on a copy, so appending ActorID_Update below does not change the
            // configured powershellParameters.
            string readParameters = powershellParameters;

            // Add ActorID_Update to read parameters if guid was specified over request attribute
            if (ActorID_Update.ToLower().StartsWith("[//target/"))
                readParameters = readParameters + Environment.NewLine + ActorID_Update;
            // feed list with attributes to be read
            foreach (string textLine in readParameters.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                // Commented-out lines are skipped, so a reference inside them is never read from
                // the target.
                if (IsValidTextLine(textLine))
                {
                    foreach (Match matchText in parameterRegEx.Matches(textLine))
                    {
                        // "[//Target/Manager]" trims to "//Target/Manager]", then
                        // "//Target/Manager", then "Target/Manager", which splits into
                        // ["Target","Manager"]. Element 0 is the prefix and element 1 the
                        // attribute name.
                        string resolvedParameter = matchText.Value.TrimStart('[').TrimEnd(']').Trim('/');
                        string[] resolvedValue = resolvedParameter.Split('/');
                        // Only plain Target and TargetModify prefixes add attributes to read;
                        // every other prefix is ignored at this stage.
                        switch (resolvedValue[0].ToLower())
                        {
                            case "target":
                            case "targetmodify":
                                if (!String.IsNullOrEmpty(resolvedValue[1]))
                                {
                                    // De-duplicates with a case-sensitive Contains, so the same
                                    // attribute referenced on several lines is requested once.
                                    if (!attributesToRead.Contains(resolvedValue[1]))
                                        attributesToRead.Add(resolvedValue[1]);
                                    break;
                                }
                                // An empty attribute segment, for example "[//Target//X]", is
                                // reported instead of being added.
                                AddEventLogMessage("!Warning missing attribute name inline : " + textLine,2);
                                break;
                            // Moves on to the next match on the same line.
                            default:
                                continue;

                        }
                    }
                }
            }
            // The non-short-circuit '|' evaluates both sides. The selection list is assigned when
            // attributes were found or at debug level; otherwise the bound selection property
            // keeps its previous value.
            if (attributesToRead.Count > 0 | loggingLevel > 3)
            {
                AddEventLogMessage("- Read from target resource  : " + readResourceActivity1_ResourceId1.ToString(),1);
                AddEventLogMessage("- ActorID to use for reading : " + readResourceActivity1_ActorId1.ToString(),1);
                AddEventLogMessage("- Read " + attributesToRead.Count.ToString() + " attribut(s) from target",1);
                readResourceActivity1_SelectionAttributes1 = attributesToRead.ToArray();

                foreach(string attributeText in attributesToRead)
                    AddEventLogMessage("  {" + attributeText + "}",3);
            }
            
            // Started last so that loggReadTargetTime measures only readResourceActivity1.
            ActionStartTime = DateTime.Now;

            if (loggingLevel >= 4)
            {
                AddEventLogMessage("[Debug], Exit : initReadResource_ExecuteCode",0);
                WriteToEventLog_ExecuteCode(sender, e);
            }

        }
        /// <summary>
        /// Runs right after readResourceActivity1. The elapsed time therefore covers the service
        /// read started after initReadResource.
        /// </summary>
        private void loggReadTargetTime_ExecuteCode(object sender, EventArgs e)
        {
            TimeSpan activityExecutionTime = DateTime.Now.Subtract(ActionStartTime);
            AddEventLogMessage("- Read target resource execution time = " + activityExecutionTime.ToString(),1);

            // Property metadata is dumped only at level 4 or above, because the listing can be
            // long.
            if (loggingLevel > 3)
            {
                string resourceMultiValued;
                AddEventLogMessage(Environment.NewLine+"[Resource property information]",4);
                if (readResourceActivity1_Resource1 != null)
                    foreach (KeyValuePair<string, ResourcePropertyInfo> resObject in readResourceActivity1_Resource1.ResourceProperties)
                    {
                        resourceMultiValued=null;
                        // MaxOccurs of 1 marks a single-valued attribute, anything else is
                        // multi-valued; MinOccurs of 1 marks a required one.
                        if (resObject.Value.MaxOccurs == 1)
                            resourceMultiValued += ", Single-valued";
                        else
                            resourceMultiValued += ", Multi-valued";

                        if (resObject.Value.MinOccurs == 1)
                            resourceMultiValued += ", Is required";

                        AddEventLogMessage(" {" + resObject.Value.Name +"}"+resourceMultiValued + ", " + resObject.Value.Type.ToString(), 4);
                    }
            }
        }
        /// <summary>
        /// Runs for every operation, Delete included, after the read step. It fills
        /// requestDictionary from the request, credentials, configuration, target attributes and
        /// environment variables, so executePowershell can replace each reference with its values.
        /// </summary>
        private void resolveParameterValues_ExecuteCode(object sender, EventArgs e)
        {
            ActionStartTime = DateTime.Now;

            string resolvedAttributeValue = null;

            // Get current request
            RequestType currentRequest = currentRequestActivity1_CurrentRequest1;
            // Request parameters are parsed once here; the Create and Modify branches below
            // enumerate this same collection.
            ReadOnlyCollection<CreateRequestParameter> requestParameters = currentRequest.ParseParameters<CreateRequestParameter>();

            // Fetch new inserted values from the updated attribute in the current request
            AddEventLogMessage(Environment.NewLine + "[Resolve parameter attribute values]",1);
            // The count logged here is the raw RequestParameters count, taken from the request
            // itself rather than from the parsed collection.
            AddEventLogMessage("- Found " + currentRequest.RequestParameters.Count + " requestParameters",1);
            
            // Resolve compatibility dictionary parameters
            UpdateDictionary("[//Operation/Requestor]", currentRequest.Creator.ToString());
            // These [//Operation/...] keys are added on every run, so scripts can reference them
            // without any WorkflowData.
            UpdateDictionary("[//Operation/Target]", currentRequest.Target.ToString());
            UpdateDictionary("[//Operation/TargetObjectType]", currentRequest.TargetObjectType.ToString());
            UpdateDictionary("[//Operation/OperationType]", currentRequest.Operation.ToString());
            UpdateDictionary("[//Operation/CreatedTime]", currentRequest.CreatedTime.ToString());
            
            // Resolve Credentials and Config
            // Resolve Credentials
            if (!String.IsNullOrEmpty(RemoteUser))
            {
                if (RemoteUser.Contains('\\'))
                {
                UpdateDictionary("[//Credentials/RemoteUser]", RemoteUser.Split('\\')[1]);
                UpdateDictionary("[//Credentials/RemoteDomain]", RemoteUser.Split('\\')[0]);
                }
                else
                    UpdateDictionary("[//Credentials/RemoteUser]", RemoteUser);
                
                // A password that starts with a comment marker such as '#' or ';' fails
                // IsValidTextLine and is treated as not specified.
                if (IsValidTextLine(RemotePassword))
                    UpdateDictionary("[//Credentials/RemotePassword]", RemotePassword);
                else
                    AddEventLogMessage("!Warning, Password not specified",1);
            }

            // Resolve RemoteServer
            if (IsValidTextLine(RemoteServer))
            {
                UpdateDictionary("[//Config/RemoteServer]", RemoteServer);
            }

            // Resolve config
            UpdateDictionary("[//Config/LogLevel]", loggingLevel.ToString());
            if (IsValidTextLine(activityName))
                UpdateDictionary("[//Config/ActivityName]", activityName);

            // Added even when null, giving a one-element list that holds null.
            UpdateDictionary("[//Config/ExecutionMode]", ExecutionMode);
            UpdateDictionary("[//Config/AuthenticationMechanism]", AuthenticationMechanism); 

            if (IsValidTextLine(powershellCmdLetPlugins))
                UpdateDictionary("[//Config/CmdLetPlugins]", powershellCmdLetPlugins);

            if (IsValidTextLine(eventLogName))
                UpdateDictionary("[//Config/EventLogName]", eventLogName);

            // Resolve CreateRequestParameter attributes
            switch (currentRequest.Operation)
            {
                // Create requests expose each attribute as "[//RequestCreate/Attr]"; a null value
                // is stored as a null entry.
                case OperationType.Create:
                    foreach (CreateRequestParameter parameter in requestParameters)
                    {
                        if (parameter.Value != null)
                            resolvedAttributeValue = parameter.Value.ToString();
                        else
                            resolvedAttributeValue = null;

                        UpdateDictionary("[//RequestCreate/" + parameter.PropertyName + "]", resolvedAttributeValue);
                    }
                    break;

                // Modify requests put the update mode into the key, so an Insert on Member becomes
                // "[//RequestInsert/Member]". Operations other than Create and Modify add no
                // request keys.
                case OperationType.Modify:
                    foreach (UpdateRequestParameter parameter in requestParameters)
                    {                        
                        if (parameter.Value == null)                            
                            resolvedAttributeValue = null;
                        else
                            resolvedAttributeValue = parameter.Value.ToString();

                        UpdateDictionary("[//Request" + parameter.Mode.ToString() + "/" + parameter.PropertyName + "]", resolvedAttributeValue);
                    }
                    break;
            }

            // Resolve target and environment references
            string readParameters = powershellParameters;
            
            // Add ActorID_Update to read parameters if guid was specified over request attribute
            if (ActorID_Update.ToLower().StartsWith("[//target/"))
                readParameters = readParameters + Environment.NewLine + ActorID_Update;
            // Second scan of the parameter text, this time to fill values for target and
            // environment references.
            foreach (string textLine in readParameters.Split(Environment.NewLine.ToCharArray(),StringSplitOptions.RemoveEmptyEntries))
            {
                if (IsValidTextLine(textLine))
                {
                    foreach (Match matchText in parameterRegEx.Matches(textLine))
                    {
                        // A reference already present, for example from WorkflowData or the
                        // request, is not resolved again, so those earlier sources win over the
                        // target resource.
                        if(!requestDictionary.ContainsKey(matchText.Value))
                        {
                            string resolvedParameter = matchText.Value.TrimStart('[').TrimEnd(']').Trim('/');
                            string[] resolvedValue = resolvedParameter.Split('/');
                            
                            switch (resolvedValue[0].ToLower())
                            {
                                case "target":
                                case "targetmodify":
                                    // A missing read (null resource) or an absent attribute is
                                    // recorded as a single null value, so the key exists and later
                                    // logging shows "{Is null}".
                                    if (readResourceActivity1_Resource1 != null && readResourceActivity1_Resource1[resolvedValue[1]] != null)
                                    {
                                        int MaxOccurs;
                                        MaxOccurs = readResourceActivity1_Resource1.ResourceProperties[resolvedValue[1]].MaxOccurs;
                                        // Single-valued attributes are stored through ToString;
                                        // multi-valued ones are expanded element by element below.
                                        if (MaxOccurs == 1)
                                        {
                                            UpdateDictionary(matchText.Value, readResourceActivity1_Resource1[resolvedValue[1]].ToString());
                                        }
                                        else
                                        {
                                            // For a multi-valued attribute holding three
                                            // addresses, the reference ends up mapped to a
                                            // three-string list.
                                            System.Array targetValue = (System.Array)readResourceActivity1_Resource1[resolvedValue[1]];

                                            for (int i = 0; i < targetValue.Length; i++)
                                            {
                                                object resolvedObject = targetValue.GetValue(i);
                                                UpdateDictionary(matchText.Value, resolvedObject.ToString());
                                            }
                                        }
                                    }
                                    else
                                    {
                                        UpdateDictionary(matchText.Value, null);
                                    }
                                    break;
                                // "[//Environment/TEMP]" stores the value of the TEMP variable, or
                                // null when it is not set.
                                case "environment":
                                case "environments":
                                    UpdateDictionary(matchText.Value, Environment.GetEnvironmentVariable(resolvedValue[1]));
                                    break;
                                // Other prefixes are left unresolved. executePowershell then finds
                                // no key for them and adds no parameter.
                                default:
                                    continue;
                            }
                        }
                    }
                }
            }

            // Failsafe masking of Default request values
            foreach (KeyValuePair<string, ArrayList> kvItem in requestDictionary)
            {
                // The remote password key is logged as present without its value.
                if (kvItem.Key == "[//Credentials/RemotePassword]")
                {
                    AddEventLogMessage(" " + kvItem.Key.Trim('[', ']') + " {Is specified}",2);
                    continue;
                }
                // Single values are always printed at level 2. Lists with several values are
                // printed one per line only above level 2; otherwise just their count is shown.
                int dictionaryCount = kvItem.Value.Count;
                if (dictionaryCount == 1)
                {
                    if (kvItem.Value[0] == null)
                        AddEventLogMessage(" " + kvItem.Key.Trim('[', ']') + " {Is null}", 2);
                    else
                        AddEventLogMessage(" " + kvItem.Key.Trim('[', ']') + " = " + kvItem.Value[0], 2);
                }
                else
                {
                    // No reason to print all values to event log unless loglevel is 3 or higher 
                    if (loggingLevel > 2)
                    {
                        // The value list is enumerated as strings, matching how UpdateDictionary
                        // stores them.
                        foreach (string value in kvItem.Value)
                            AddEventLogMessage(" " + kvItem.Key.Trim('[', ']') + " = " + value, 3);
                    }
                    else
                        AddEventLogMessage(" " + kvItem.Key.Trim('[', ']') + " {contains " + kvItem.Value.Count.ToString() + " values}", 2);
                }
                    
            }

            // Measures time from the ActionStartTime set at the top of this handler.
            TimeSpan activityExecutionTime = DateTime.Now.Subtract(ActionStartTime);
            AddEventLogMessage("- Resolve Parameter Values execution time = " + activityExecutionTime.ToString(),1);

            if (loggingLevel >= 4)
            {
                AddEventLogMessage("[Debug], Exit : resolveParameterValues_ExecuteCode",0);
                WriteToEventLog_ExecuteCode(sender, e);
            }
        }
        /// <summary>
        /// Opens a runspace or impersonates according to ExecutionMode, builds the PowerShell
        /// session from the script and the resolved parameter lines, runs it, and keeps the first
        /// Hashtable returned for initUpdateTargetActivity. Failures are logged, flushed to the
        /// event log and rethrown.
        /// </summary>
        private void executePowershell_ExecuteCode(object sender, EventArgs e)
        {
            // Restarted so the logged execution time covers opening the runspace, adding
            // parameters and running the script.
            ActionStartTime = DateTime.Now;

            // Variables for impersonation support to open local runspace
            WindowsImpersonationContext impersonationContext = null;
            // Token handle from LogonUser. It stays IntPtr.Zero unless impersonation succeeds,
            // which lets endImpersonating run safely more than once.
            IntPtr userHandle = IntPtr.Zero;
            PowershellUtils powerShellUtils = new PowershellUtils ();
            // Remains null in LocalExecutionAsUser mode and for unknown modes, since only the
            // other two cases open a runspace.
            Runspace runspace = null;

            // Check password when running as user
            if (ExecutionMode.Equals("LocalExecutionAsUser") || ExecutionMode.Equals("RemoteExecutionAsUser"))
            {
                // Only logs; a missing password does not stop execution here.
                if (!IsValidTextLine(RemotePassword))
                    AddEventLogMessage("!Warning, Password is not specified or empty",2);

                else
                    AddEventLogMessage("- Password is specified",3);
            }
            // Exactly one branch runs. An ExecutionMode that matches none of the three cases
            // leaves both runspace and impersonation untouched.
            switch (ExecutionMode)
            {
                case "LocalExecutionAsFimService":
                    // All-null arguments request a local runspace under the service's own
                    // identity.
                    runspace = powerShellUtils.OpenRunSpace(null, null, null, null);
                    break;
                case "LocalExecutionAsUser":
                    // Impersonation stays in effect for the rest of this handler and is undone by
                    // endImpersonating on every exit path.
                    startImpersonating(RemoteUser, ref impersonationContext, ref userHandle);
                    // A null context means LogonUser or Impersonate failed. The buffer is flushed
                    // so the recorded error code reaches the event log before the exception ends
                    // the workflow.
                    if (impersonationContext == null)
                    {
                        endImpersonating(ref impersonationContext, ref userHandle);
                        WriteToEventLog_ExecuteCode(sender, e);
                        throw new Exception("- Failed to impersonate user : " + RemoteUser);
                    }
                    break;
                case "RemoteExecutionAsUser":
                    try
                    {
                        AddEventLogMessage(Environment.NewLine + "[Open Powershell Runspace]", 1);
                        // Without a remote server the mode falls back to a local runspace.
                        if (IsValidTextLine(RemoteServer))
                        {
                            AddEventLogMessage("- Open remote runspace on server:" + RemoteServer + ", user:" + RemoteUser + ", AuthMech = " + AuthenticationMechanism, 1);
                            // The plain-text password is converted to a SecureString by
                            // PowershellUtils before the remote connection is opened.
                            runspace = powerShellUtils.OpenRunSpace(RemoteServer, RemoteUser, powerShellUtils.ConvertToSecureString(RemotePassword), AuthenticationMechanism);
                        }
                        else
                        {

                            AddEventLogMessage("- Remote server not specified, Open local runspace", 1);
                            runspace = powerShellUtils.OpenRunSpace(null, null, null, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The rethrown exception keeps the original message but uses the
                        // original's InnerException as its inner exception.
                        AddEventLogMessage(ex.Message, 0);
                        endImpersonating(ref impersonationContext, ref userHandle);
                        WriteToEventLog_ExecuteCode(sender, e);
                        throw new Exception(ex.Message, ex.InnerException);
                    }
                    break;                
            }



            // Open Powershell session
            PowerShell psSession = PowerShell.Create();
            psSession.Runspace = runspace;

            // The finally block below disposes the session and runspace and ends impersonation,
            // whether execution succeeds or throws.
            try
            {
                // Add plugin modules if specified
                if (IsValidTextLine(powershellCmdLetPlugins))
                {
                    // runspace is passed by ref, so PowershellUtils receives this method's
                    // variable rather than the session's property.
                    powerShellUtils.AddPlugins(powershellCmdLetPlugins, ref runspace);
                }

                // Add script to powershell instance
                psSession.AddScript(executePowershellScript);

                // Add parameters to cmdlet
                AddEventLogMessage(Environment.NewLine + "[Add PowerShell input parameters]",2);
                // Third scan of the parameter text. "  -Name [//Target/DisplayName]" is trimmed to
                // "Name [//Target/DisplayName]", then split into parameter name "Name" and value
                // "[//Target/DisplayName]".
                foreach (string inputParameter in powershellParameters.Split(Environment.NewLine.ToCharArray(),StringSplitOptions.RemoveEmptyEntries))
                {
                    string parameterName;
                    string parameterValue;
                    string parameterMatch = null;

                    ArrayList parameterList = new ArrayList();

                    // Trim text
                    parameterName = inputParameter.Trim(' ').TrimStart('-');
                
                    // Checked after the leading '-' has been removed, so lines written as comments
                    // are dropped here.
                    if (IsValidTextLine(parameterName))
                    {
                        // Split the text into parameter attribute and value
                        parameterMatch = parameterName.Split(' ')[0];
                        // Math.Min covers lines without a value: for "-Verbose" the name is 7
                        // characters long, so only 7 characters are removed, leaving an empty
                        // value. The default case then adds no parameter for it.
                        parameterValue = parameterName.Remove(0, Math.Min(parameterMatch.Length + 1, parameterName.Length));
                        parameterList = new ArrayList();

                        // Build parameters. Check if parameter value contain a resolveable reference
                        switch (parameterValue.ToLower())
                        {
                            // "-Force true" becomes a Boolean parameter. Text is converted only
                            // for these two exact values, compared case-insensitively.
                            case "true":
                            case "false":
                                psSession.AddParameter(parameterMatch, Convert.ToBoolean(parameterValue));
                                AddEventLogMessage("-" + parameterMatch + " = " + parameterValue, 2);
                                // continue skips the value-logging loop at the end of the
                                // iteration.
                                continue;

                            case "[//credentials/pscredential]":
                                // Convert Password to secure string
                                SecureString SecurePassword = powerShellUtils.ConvertToSecureString(PSCredentialPassword);
                                // The password is made read-only before it is wrapped in a
                                // PSCredential.
                                SecurePassword.MakeReadOnly();

                                // Build PSCredential object and add to parameter
                                PSCredential pscredential = new PSCredential(PSCredentialUserName, SecurePassword);
                                psSession.AddParameter(parameterMatch, pscredential);
                                AddEventLogMessage("-" + parameterMatch + " {PSCredential}", 2);
                                continue;

                            // The switch matches the lowercased text, but TryGetValue uses the
                            // value as written, so it finds the key only when the line uses the
                            // same casing, "[//Credentials/RemotePassword]". continue keeps the
                            // password out of the value-logging loop.
                            case "[//credentials/remotepassword]":
                                // Resolve RemotePassword
                                if (requestDictionary.TryGetValue(parameterValue, out parameterList))
                                {
                                    psSession.AddParameter(parameterMatch, parameterList[0]);
                                }
                                AddEventLogMessage("-" + parameterMatch + " {Is Present}", 2);
                                continue;

                            default:
                                // A reference is replaced by its dictionary values. Several values
                                // are passed as an object array, one value as a scalar, and an
                                // unknown key adds no parameter because TryGetValue leaves
                                // parameterList null.
                                if (parameterRegEx.Match(parameterValue).Length > 0)
                                {
                                    if (requestDictionary.TryGetValue(parameterValue, out parameterList))
                                    {
                                        if (parameterList.Count > 1)
                                            psSession.AddParameter(parameterMatch, parameterList.ToArray());
                                        else
                                            psSession.AddParameter(parameterMatch, parameterList[0]);
                                    }
                                }
                                else if (!String.IsNullOrEmpty(parameterValue))
                                {
                                    // Literal values have surrounding double quotes removed, then
                                    // single quotes: "\"C:\\Temp\"" becomes C:\Temp. parameterList
                                    // is still the empty list, so the loop below logs nothing
                                    // more.
                                    psSession.AddParameter(parameterMatch, parameterValue.Trim('\"').Trim('\''));
                                    AddEventLogMessage("-" + parameterMatch + " = " + parameterValue.Trim('\"').Trim('\''), 2);
                                }
                                break;
                        }

                        // Failsafe logging of parameters read from dictionary
                        if (parameterList != null)
                        {
                            // Logs only values taken from requestDictionary; the literal, Boolean
                            // and credential cases have already logged or skipped this step.
                            foreach (string lmValue in parameterList)
                            {
                                AddEventLogMessage("-" + parameterMatch + " = " + lmValue, 2);
                            }
                        }
                    }
                }

                // Execute powershell cmdlet
                AddEventLogMessage(Environment.NewLine + "[Execute powershell]",1);
                ICollection<System.Management.Automation.PSObject> outputCollection = null;
                string executionResult = null;
                // A false return means execution failed. The handler logs, ends impersonation,
                // flushes the buffer and throws; the finally block still disposes the session and
                // runspace.
                if (!powerShellUtils.ExecutePowershell(psSession, ref outputCollection, ref executionResult, false))
                {
                    AddEventLogMessage("[Error], Command failed to execute : " + executionResult, 0);
                    endImpersonating(ref impersonationContext, ref userHandle);
                    WriteToEventLog_ExecuteCode(sender, e);
                    throw new Exception("- Powershell execution error : " + executionResult);
                }
                else
                {
                    // Warnings are checked before errors, so when both streams have entries only
                    // the warning is reported. Each case writes the whole buffer at once with its
                    // own event type and ID, apart from the final information entry.
                    if (psSession.Streams.Warning.Count > 0)
                    {
                        AddEventLogMessage("[Warning], Command executed with following warning" + psSession.Streams.Warning[0].Message + Environment.NewLine,0);
                        EventLog.WriteEntry(eventLogSource + "." + activityName, eventLogMessage, EventLogEntryType.Warning, 2000);
                    }
                    else if (psSession.Streams.Error.Count > 0)
                    {
                        AddEventLogMessage("[Error], Command executed with following error" + psSession.Streams.Error[0].Exception.Message + Environment.NewLine, 0);
                        EventLog.WriteEntry(eventLogSource + "." + activityName, eventLogMessage, EventLogEntryType.Error, 3000);
                    }
                    else
                        AddEventLogMessage("- Sucess: Command completed successfully ",1);

                    // Handle powershell execution time
                    TimeSpan activityExecutionTime = DateTime.Now.Subtract(ActionStartTime);
                    AddEventLogMessage("- Powershell execution time = " + activityExecutionTime.ToString(),1);

                    // Handle powershell command return value
                    if (outputCollection.Count > 0)
                    {
                        if (outputCollection.Count == 1)
                            AddEventLogMessage("- Powershell returned 1 PSObject",2);
                        else if (outputCollection.Count > 1)
                            AddEventLogMessage("[Warning] Powershell returned " + outputCollection.Count + " Powershell Objects, only first will be used, Check powershell script syntax.",2);

                        // Check which object is a HashTable type
                        foreach (PSObject psObject in outputCollection)
                        {
                            // Use first HashTable that are returned
                            if (resultHashTable == null)
                            {
                                // Check object is a Hashtable
                                if (psObject.BaseObject is Hashtable)
                                {
                                    // BaseObject unwraps the PSObject, so a script ending with
                                    // @{Email='x'} yields the underlying Hashtable.
                                    resultHashTable = (Hashtable)psObject.BaseObject;
                                    break;
                                }
                                else
                                    AddEventLogMessage("{Warning}, returned PSObject is not a HashTable type, Skipping object",2);
                            }
                        }

                        // Log input type to event log
                        if (resultHashTable != null && resultHashTable.Keys.Count > 0)
                        {
                            // Each key's runtime type is logged to help match values to target
                            // attributes; a null value logs an empty type.
                            AddEventLogMessage("- Returned " + resultHashTable.Keys.Count + " parameters",2);
                            foreach (string functionParameterKey in resultHashTable.Keys)
                                AddEventLogMessage(" {" + functionParameterKey + "}, Type=" + Convert.ToString(resultHashTable[functionParameterKey]?.GetType()),3);
                        }
                    
                    }
                    else
                        resultHashTable = null; 
                
                    // End impersonation
                    endImpersonating(ref impersonationContext, ref userHandle);
                
                    if (loggingLevel >= 4)
                    {
                        AddEventLogMessage("[Debug], Exit : executePowershell_ExecuteCode",0);
                        WriteToEventLog_ExecuteCode(sender, e);
                    }
                }
            }
            finally
            {
                // Release the session and runspace, and end impersonation, on every path
                psSession.Dispose();
                // runspace is null in modes that do not open one, hence the check.
                if (runspace != null)
                    runspace.Dispose();
                // Runs on every path; it is a no-op when impersonation has already ended or never
                // started.
                endImpersonating(ref impersonationContext, ref userHandle);
            }
        }
        /// <summary>
        /// Picks the script text before executePowershell runs. Inline configuration takes
        /// precedence over a file, and finding no script stops the workflow with an exception after
        /// flushing the log.
        /// </summary>
        private void getPowershellCmdLetScript_ExecuteCode(object sender, EventArgs e)
        {
            AddEventLogMessage(Environment.NewLine + "[Reading PowerShell Script]", 1);

            // Handle powershell script configuration
            if (IsValidTextLine(PowershellCmdLetScript))
            {
                AddEventLogMessage("- Reading script from activity configuration",1);
                executePowershellScript = PowershellCmdLetScript;
            }
            else if (IsValidTextLine(PowershellCmdLetFile))
            {
                AddEventLogMessage("- Reading script from file : " + PowershellCmdLetFile,1);
                // A relative path is resolved against the process's current directory. A missing
                // file is only logged here, and the empty check below then throws.
                if (File.Exists(PowershellCmdLetFile))
                {
                    executePowershellScript = File.ReadAllText(PowershellCmdLetFile);
                }
                else
                {
                    AddEventLogMessage("[Error], File not found",1);
                }
            }
            else
            {
                AddEventLogMessage(
                    "{Error}, Failed to read powershell script from either configuration or file" + Environment.NewLine +
                    "# Check if script is defined in activity configuration or if specified file exist", 1);
            }
            
            // At level 3 the full script is written between banner lines so that the logged run
            // shows exactly what was executed.
            if (!String.IsNullOrEmpty(executePowershellScript))
            {
                AddEventLogMessage(Environment.NewLine + "==================== Start PowerShell script ====================" + Environment.NewLine + executePowershellScript + Environment.NewLine + "===================== End PowerShell script =====================", 3);
            }
            else
            {
                WriteToEventLog_ExecuteCode(sender, e);
                throw new Exception("PowerShell cmdlet script is not specified, exit execute PowerShell");
            }

            if (loggingLevel >= 4)
            {
                AddEventLogMessage("[Debug], Exit : getPowershellCmdLetScript_ExecuteCode",0);
                WriteToEventLog_ExecuteCode(sender, e);
            }
        }

        #region Impersonation support
        /// <summary>
        /// Logs on with RemoteUser and RemotePassword and impersonates the resulting token on the
        /// current thread. On any failure the context stays null and the handle zero, which the
        /// caller treats as failure.
        /// </summary>
        private void startImpersonating(
            string RemoteUser, 
            ref WindowsImpersonationContext impersonationContext, 
            ref IntPtr userHandle)
        {
            string activeUser = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            AddEventLogMessage("- Running workflow under current user : " + activeUser,2);

            impersonationContext = null;
            userHandle = IntPtr.Zero;

            string ImpersonatedUser = RemoteUser.Split('\\').Last();
            string ImpersonatedDomain = RemoteUser.Contains('\\') ? RemoteUser.Split('\\')[0] : "";
            string ImpersonatedPassword = RemotePassword;
            
            try
            {
                if (String.IsNullOrEmpty(ImpersonatedDomain))
                    ImpersonatedDomain = Environment.UserDomainName;

                AddEventLogMessage("- Impersonate as : " + ImpersonatedDomain + "\\" + ImpersonatedUser,2);

                // Batch logon (type 4) with the default provider; the token handle is returned
                // through userHandle.
                bool loggedOn = LogonUser(ImpersonatedUser, ImpersonatedDomain, ImpersonatedPassword, (int)LogonType.LOGON32_LOGON_BATCH, (int)LogonProvider.LOGON32_PROVIDER_DEFAULT, ref userHandle);
                
                if (!loggedOn)
                {
                    // The Win32 error code is available because the import sets SetLastError =
                    // true.
                    AddEventLogMessage("Exception impersonating user, error code: " + Marshal.GetLastWin32Error(),1);
                }
                else
                {
                    // The thread now runs as the logged-on user until Undo is called in
                    // endImpersonating.
                    impersonationContext = WindowsIdentity.Impersonate(userHandle);
                    AddEventLogMessage("- Switch user context to user : " + System.Security.Principal.WindowsIdentity.GetCurrent().Name,2);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, not rethrown; the null context tells the caller that
                // impersonation did not happen.
                AddEventLogMessage("# Error : " + ex.Message,0);
            }
        }
        /// <summary>
        /// Undoes impersonation and closes the token, then resets both refs. Calling it again, or
        /// when nothing was started, does nothing.
        /// </summary>
        private void endImpersonating(ref WindowsImpersonationContext impersonationContext, ref IntPtr userHandle)
        {
            if (impersonationContext != null || userHandle != IntPtr.Zero)
            {
                if (impersonationContext != null)
                    impersonationContext.Undo();

                if (userHandle != IntPtr.Zero)
                    CloseHandle(userHandle);

                AddEventLogMessage("- Exit impersonation, switched back to user : " + System.Security.Principal.WindowsIdentity.GetCurrent().Name,2);
                impersonationContext = null;
                userHandle = IntPtr.Zero;
            }
        }

        #region Pinvoke support
        /// <summary>
        /// Win32 logon used to obtain the token for impersonation.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool LogonUser(
            string pszUsername,
            string pszDomain,
            string pszPassword,
            int dwLogonType,
            int dwLogonProvider,
            ref IntPtr phToken);

        /// <summary>
        /// Releases the token handle obtained from LogonUser.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Logon type passed to LogonUser; batch logon has the value 4.
        /// </summary>
        public enum LogonType
        {
            LOGON32_LOGON_BATCH = 4
        }

        /// <summary>
        /// Default logon provider, value 0.
        /// </summary>
        public enum LogonProvider
        {
            LOGON32_PROVIDER_DEFAULT = 0
        }

        #endregion Pinvoke support
        #endregion

        /// <summary>
        /// Runs only in the ResultsFound branch, after the script has returned output. It resolves
        /// the update target and actor, then turns each targetUpdateParameters line into
        /// UpdateRequestParameter entries or WorkflowData writes using values from resultHashTable.
        /// </summary>
        private void initUpdateTargetActivity_ExecuteCode(object sender, EventArgs e)
        {
            // Output parameters to log
            AddEventLogMessage(Environment.NewLine + "[Configured Update Target Parameters]",2);
            AddEventLogMessage(targetUpdateParameters,2);

            // Get parent workflow
            SequentialWorkflow owner;
            if (!SequentialWorkflow.TryGetContainingWorkflow(this, out owner))
                throw new InvalidOperationException("[Error], Couldnot get parent workflow");

            // Resolve Update Resource ID
            Guid UpdateTargetResourceID = owner.TargetId;
            AddEventLogMessage(Environment.NewLine + "[Resolve Update Resource ID]",3);
            // The target defaults to the workflow TargetId and is replaced only when
            // updateTargetResourceIdParameter resolves to a GUID.
            ResolveActorTargetID(updateTargetResourceIdParameter,ref UpdateTargetResourceID);
            updateResourceActivity1_ResourceId1 = UpdateTargetResourceID;

            // Resolve target ActorID on update
            Guid UpdateActorID = owner.ActorId;
            AddEventLogMessage(Environment.NewLine + "[Resolve Update ActorID]",3);
            // The actor defaults to the workflow ActorId. A [//Target/...] reference can resolve
            // here because resolveParameterValues has already filled it.
            ResolveActorTargetID(ActorID_Update, ref UpdateActorID);
            updateResourceActivity1_ActorId1 = UpdateActorID;

            // Restructure powershell output and added result updateparameters
            List<UpdateRequestParameter> updateParametersList = new List<UpdateRequestParameter>();
            AddEventLogMessage(Environment.NewLine + "[Create UpdateRequestParameter and update WorkFlowData]",2);
            foreach (string updateParameterLine in targetUpdateParameters.Split(Environment.NewLine.ToCharArray(),StringSplitOptions.RemoveEmptyEntries))
            {
                if (IsValidTextLine(updateParameterLine))
                {
                    // "-Email [//Target/Email]" splits at the first space into "-Email", which
                    // trims to the Hashtable key "Email".
                    string pscmdletParameterName = updateParameterLine.Split(" ".ToCharArray(), 2)[0].Trim(' ').TrimStart('-');
                    // Everything after the first space is the destination, here
                    // "[//Target/Email]".
                    string targetParameterValue = updateParameterLine.Substring(updateParameterLine.IndexOf(" ") + 1).Trim(' ');
                    // Trimming brackets and slashes gives "Target/Email", so the type is "Target"
                    // and the name "Email".
                    string targetParameterType = targetParameterValue.Trim('[', ']', '/').Split('/')[0];
                    string targetParameterName = targetParameterValue.Trim('[', ']', '/').Split('/')[1];

                    object targetParameterObject = null;

                    // Output errors for not found target properties
                    if (readResourceActivity1_Resource1 != null && targetParameterType.StartsWith("Target", StringComparison.OrdinalIgnoreCase) && !readResourceActivity1_Resource1.ResourceProperties.ContainsKey(targetParameterName))
                    {
                        // When the target was read and the attribute is not among its properties
                        // (exact match), the line is reported and produces no update.
                        AddEventLogMessage("#Error: Target attribute " + targetParameterName + " is missing or incorrect spelled",2);
                    }
                    else if (resultHashTable.ContainsKey(pscmdletParameterName))
                    {
                        // Lines whose key is missing from the Hashtable are skipped without a
                        // message.
                        targetParameterObject = resultHashTable[pscmdletParameterName];

                        ArrayList outputValueList = new ArrayList();
                        // A single value, an array or an ArrayList is normalized into one list, so
                        // every mode below can iterate it.
                        if (targetParameterObject is Array)
                            outputValueList.AddRange((Array)targetParameterObject);
                        else if (targetParameterObject is ArrayList)
                            outputValueList.AddRange((ArrayList)targetParameterObject);
                        else
                            outputValueList.Add(targetParameterObject);

                        switch (targetParameterType.ToLower())
                        {
                            // TargetConcat produces no update parameters.
                            case "targetconcat":
                                break;
                            // TargetSet first clears the attribute with a Modify to null, then
                            // inserts each value. Returning {"a","b"} gives Modify null, Insert a,
                            // Insert b.
                            case "targetset":
                                updateParametersList.Add(new UpdateRequestParameter(targetParameterName, UpdateMode.Modify, null));
                                foreach (object itemObject in outputValueList)
                                    updateParametersList.Add(new UpdateRequestParameter(targetParameterName, UpdateMode.Insert, itemObject));
                                break;
                            // Single-valued replacement uses only the first returned value.
                            case "target":
                            case "targetmodify":
                                updateParametersList.Add(new UpdateRequestParameter(targetParameterName, UpdateMode.Modify, outputValueList[0]));
                                break;
                            // Adds every returned value to a multi-valued attribute.
                            case "targetinsert":
                            case "targetadd":
                                foreach (object itemObject in outputValueList)
                                    updateParametersList.Add(new UpdateRequestParameter(targetParameterName, UpdateMode.Insert, itemObject));
                                break;
                            // Removes every returned value from a multi-valued attribute.
                            case "targetremove":
                            case "targetdel":
                            case "targetdelete":
                                foreach (object itemObject in outputValueList)
                                    updateParametersList.Add(new UpdateRequestParameter(targetParameterName, UpdateMode.Remove, itemObject));
                                break;

                            // Writes to the containing workflow's WorkflowDictionary instead of
                            // the resource, so later activities in the same workflow can read the
                            // value.
                            case "workflowdata":
                                // Update existing workflowData if attribute already exist

                                Object existingAttributeValue = null;
                                if (owner.WorkflowDictionary.TryGetValue(targetParameterName, out existingAttributeValue))
                                {
                                    AddEventLogMessage("- Update existing WorkFlowData attribute : " + targetParameterName,2);

                                    // New values come first and existing values are appended.
                                    // Existing ["a"] plus returned ["b"] is stored as ["b","a"].
                                    if (existingAttributeValue is Array)
                                        outputValueList.AddRange((Array)existingAttributeValue);
                                    else if (existingAttributeValue is ArrayList)
                                        outputValueList.AddRange((ArrayList)existingAttributeValue);
                                    else
                                        outputValueList.Add(existingAttributeValue);

                                    // Remove then Add, because Add on an existing key throws.
                                    owner.WorkflowDictionary.Remove(targetParameterName);
                                    owner.WorkflowDictionary.Add(targetParameterName, outputValueList.ToArray());
                                }
                                else
                                {
                                    AddEventLogMessage("- Add WorkFlowData attribute : " + targetParameterName,2);
                                    owner.WorkflowDictionary.Add(targetParameterName, outputValueList.ToArray());
                                }
                                foreach (Object fetchWFValue in outputValueList)
                                    AddEventLogMessage(targetParameterName + " = " + fetchWFValue.ToString(),2);

                                break;

                            default:
                                // Any other type keeps the line from producing an update and is
                                // only reported.
                                AddEventLogMessage("[Warning], Type <" + targetParameterType + "> is not supported, use Target,Target,TargetInsert,TargetRemove or WorkFlowData",2);
                                break;
                        }
                    }
                }
            }
            
            // The update list is assigned only when something was built; the
            // ReadyForUpdateResource rule condition then decides whether the update activity runs.
            if (updateParametersList != null && updateParametersList.Count > 0)
            {
                updateResourceActivity1_UpdateParameters1 = updateParametersList.ToArray();
                AddEventLogMessage("- Add following UpdateRequestParameter(s)",2);
                foreach (UpdateRequestParameter updateParameterObject in updateResourceActivity1_UpdateParameters1)
                    AddEventLogMessage(updateParameterObject.Mode.ToString() + " " + Convert.ToString(updateParameterObject.Value) + " on attribute:" + updateParameterObject.PropertyName,2);
            }

            // Run activity
            AddEventLogMessage(Environment.NewLine + "[Commit UpdateRequestParameters to resource]",1);
            AddEventLogMessage("- Update resource : " + updateResourceActivity1_ResourceId1.ToString(),1);
            AddEventLogMessage("- Update actorID = " + updateResourceActivity1_ActorId1.ToString(),1);
            // Started last so that logUpdateTargetTime measures only updateResourceActivity1.
            ActionStartTime = DateTime.Now;

            if (loggingLevel >= 4)
            {
                AddEventLogMessage("[Debug], Exit : initUpdateTargetActivity_ExecuteCode",0);
                WriteToEventLog_ExecuteCode(sender, e);
            }
        }

        /// <summary>
        /// Runs after updateResourceActivity1 and logs the time since initUpdateTargetActivity
        /// finished.
        /// </summary>
        private void logUpdateTargetTime_ExecuteCode(object sender, EventArgs e)
        {
            TimeSpan activityExecutionTime = DateTime.Now.Subtract(ActionStartTime);
            AddEventLogMessage("- Update target execution time = " + activityExecutionTime.ToString(),1);
        }
        /// <summary>
        /// The Delete branch only logs; no read, update or WorkflowData change happens for it in
        /// this handler.
        /// </summary>
        private void handleDeleteOperation_ExecuteCode(object sender, EventArgs e)
        {
            AddEventLogMessage(Environment.NewLine + "[Delete Operation]",3);
            AddEventLogMessage("- Operation is not handled by this activity",3);
        }
        /// <summary>
        /// Writes the accumulated buffer as one information entry (ID 1000). It runs as the last
        /// child of the sequence and is also called directly for debug flushes and before thrown
        /// errors.
        /// </summary>
        private void WriteToEventLog_ExecuteCode(object sender, EventArgs e)
        {
            // Logging level 0 turns off every write from this method.
            if (loggingLevel > 0)
            {
                // Source name is the fixed prefix plus activityName; an empty activityName leaves
                // a trailing dot.
                string fullEventLogSource = eventLogSource + "." + activityName;

                // Verify user specified eventlog exist
                if (!String.IsNullOrEmpty(eventLogName) && EventLog.Exists(eventLogName) && EventLog.SourceExists(fullEventLogSource))
                {
                    try
                    {
                        // The custom log is used only after the check above has confirmed that
                        // both the log and the source exist.
                        using (EventLog eventLog = new EventLog(eventLogName, ".", fullEventLogSource))
                        {
                            // Verify if source exist, otherwise create it
                            if (!EventLog.SourceExists(fullEventLogSource))
                                EventLog.CreateEventSource(fullEventLogSource, eventLogName);

                            // Write event using specified eventlog
                            eventLog.Source = fullEventLogSource;
                            eventLog.WriteEntry(eventLogMessage, EventLogEntryType.Information, 1000);
                        }
                    }
                    catch (Exception ex)
                    {
                        // On failure the error is added to the buffer, and the static WriteEntry
                        // writes to the source's registered log, registering the source under the
                        // Application log if it does not exist yet.
                        AddEventLogMessage("Error : " + ex.Message,1);
                        AddEventLogMessage("# Failed to use specified eventlog name [" + eventLogName + "] and source [" + fullEventLogSource + "], switch to default application log",1);
                        EventLog.WriteEntry(fullEventLogSource, eventLogMessage, EventLogEntryType.Information, 1000);
                    }
                }
                else
                    // switch to default eventlog
                    EventLog.WriteEntry(fullEventLogSource, eventLogMessage, EventLogEntryType.Information, 1000);
            }
        }
        /// <summary>
        /// Runs in the branch taken when readResourceActivity1 is not run, and records that the
        /// read was skipped.
        /// </summary>
        private void loggNoReadResourceRequired_ExecuteCode(object sender, EventArgs e)
        {
            AddEventLogMessage("- No [//Target/*] specified in powershell parameters, Skip read resource activity because reading properties is not required",1);
        }
    }


}
