/*
 * Fixed strings for the workflow settings form. myDefaultValues gives the starting text placed in
 * each text box, and myToolTip gives the hover help for the same fields. Both are structs of const
 * strings, so the form reads them only as compile-time values and never creates an instance.
 */
using System;

namespace WebUI
{
    /// <summary>
    /// Starting text for the form's text boxes. A box keeps this text until a user or a stored
    /// setting replaces it, so a field left untouched hands this exact string, leading ';'
    /// included, to the activity and to the saved data.
    /// </summary>
    struct myDefaultValues
    {
        public const string activityName = ";Specify the name of the activity";
        public const string readResourceActorID = ";Blank for current actor | {guid} | [//WorkflowData/{AttributeName}]";
        public const string readResourceIDParameter = ";Blank for current target | {guid} | WorkflowData/{AttributeName}]";
        public const string remoteServerName = ";Specify remote server for remote execution or leave blank for local server.";
        public const string RemoteUser = ";Specify the remote domain account (Remote powershell only).";
        public const string PSCredentialUsername = ";Specify the domain account (Powershell credentials only).";
        public const string powershellCmdLetFile = ";Enter the powershell cmdlet file to execute.";
        public const string powershellCmdLetPlugins = ";Enter the powershell plugins to use.";
        /// <summary>
        /// The '/n' pairs are not line breaks. The form replaces each '/n' with Environment.NewLine
        /// before showing the box, so this one string becomes a multi-line sample; for example,
        /// 'script./n;PARAM(' is shown as two lines.
        /// </summary>
        public const string powershellCmdLetScript = ";Enter the powershell cmdlet script./n;PARAM(PARAM($FirstName,$LastName)/n;/n;$Result = @{}/n;$Result.Add('DisplayName','$FirstName,$LastName')/n;/n;$Result";
        public const string powershellParameters = ";Specify the parameters for the powershell cmdlet script example:[//Target/FirstName], [RequestInsert/Roles], [//RequestCreate/LastName], [//Environment/Computername]";
        public const string updateResourceActorID = ";Blank for current actor | {guid} | [//WorkflowData/{AttributeName}]";
        public const string updateResourceID = ";{PS ParameterName} | GUID | [//Target|WorkflowData|RequestInsert|RequestRemove/{AttributeName}]";
        public const string updateResourceAttributeParameters = ";{PS ParameterName} | GUID | [//Target|WorkflowData|RequestInsert|RequestRemove/{AttributeName}]";
        public const string eventLogName = ";{FIM.Powershell.Extensions}";
        /// <summary>
        /// These two are bare values, without the leading ';' that the text box defaults above
        /// carry.
        /// </summary>
        public const string AuthenticationMechanism = "Default";
        public const string ExecutionMode = "Normal";

    }
    /// <summary>
    /// Hover help for the form's fields. Text boxes carry it on the box itself, while the checkbox
    /// row carries it on the cell that holds the checkbox.
    /// </summary>
    struct myToolTip
    {
        public const string activityName = "The name of the activity, will be used in eventlog";
        public const string readResourceActorIDParameter = "Used to specify the actorID to use for reading a resource";
        public const string readResourceIDParameter = "Used to specify witch resource to read from, If not specified the default from current request is used";
        public const string remoteServerName = "Specify the servername on witch the powershell should be executed on, if not specified local execution is used";
        public const string PSCredentialUserName = "Specifies a powershell credential username";
        public const string PSCredentialPassword = "Specifies a powershell credential password";
        public const string RemoteUser = "Specifies a remote username";
        public const string RemotePassword = "Specifies a remote password";
        public const string powershellCmdLetFile = "Enter the powershell full path to script.";
        public const string powershellCmdLetPlugins = "Specify powershell plugins to be used by script.";
        public const string powershellCmdLetScript = "Enter the powershell cmdlet script.";
        public const string powershellParameters = "Syntax : {Parametername} [//Target|RequestCreate|RequestInsert|RequestRemove|RequestModify|Environment/Attribute|Value] or [//Credentials/RemoteUser|UserDomain|Password]";
        public const string updateResourceActorIDParameter = "Syntax : {PS ParameterName} | GUID | [//Target|WorkflowData|RequestInsert|RequestRemove/{AttributeName}] Enter the workflow actorID guid to use for updating resources, Enter blank to use current requestor.";
        public const string updateResourceIDParameter = "Syntax : {PS ParameterName} | GUID | [//Target|WorkflowData|RequestInsert|RequestRemove/{AttributeName}], Used to select witch target resource should be updated, Enter blank to use current target.";
        public const string updateResourceAttributeParameters = "Syntax : {PS ParameterName} | GUID | [//Target|WorkflowData|TargetInsert|TargetRemove|TargetSet/{AttributeName}], Used to select witch target resource should be updated, Enter blank to use current target.";
        public const string eventLogName = "Specify Eventlog name to write eventlog entries into";
        public const string AuthenticationMechanism = "Select AuthenticationMechanism to use for remote logon";
        public const string ExecutionMode = "Select type of execution";
    }
}
