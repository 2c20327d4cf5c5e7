using System;
using System.Workflow.ComponentModel;
using System.Workflow.Activities;
using System.Workflow.Activities.Rules;

namespace FIMActivitiesLibrary
{
    public partial class PowershellActivity
    {
        #region Designer generated code

        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.CanModifyActivities = true;
            System.Workflow.ComponentModel.ActivityBind activitybind1 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind2 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind3 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind4 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind5 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind6 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind7 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.Activities.Rules.RuleConditionReference ruleconditionreference1 = new System.Workflow.Activities.Rules.RuleConditionReference();
            System.Workflow.Activities.Rules.RuleConditionReference ruleconditionreference2 = new System.Workflow.Activities.Rules.RuleConditionReference();
            System.Workflow.Activities.Rules.RuleConditionReference ruleconditionreference3 = new System.Workflow.Activities.Rules.RuleConditionReference();
            System.Workflow.Activities.Rules.RuleConditionReference ruleconditionreference4 = new System.Workflow.Activities.Rules.RuleConditionReference();
            System.Workflow.ComponentModel.ActivityBind activitybind8 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.Activities.Rules.RuleConditionReference ruleconditionreference5 = new System.Workflow.Activities.Rules.RuleConditionReference();
            this.logUpdateTargetTime = new System.Workflow.Activities.CodeActivity();
            this.updateResourceActivity1 = new Microsoft.ResourceManagement.Workflow.Activities.UpdateResourceActivity();
            this.loggNoReadResourceRequired = new System.Workflow.Activities.CodeActivity();
            this.loggReadTargetTime = new System.Workflow.Activities.CodeActivity();
            this.readResourceActivity1 = new Microsoft.ResourceManagement.Workflow.Activities.ReadResourceActivity();
            this.NoUpdatesFound = new System.Workflow.Activities.IfElseBranchActivity();
            this.UpdatesFound = new System.Workflow.Activities.IfElseBranchActivity();
            this.ifElseBranchActivity2 = new System.Workflow.Activities.IfElseBranchActivity();
            this.ifElseBranchActivity1 = new System.Workflow.Activities.IfElseBranchActivity();
            this.CheckForTargetUpdates = new System.Workflow.Activities.IfElseActivity();
            this.initUpdateTargetActivity = new System.Workflow.Activities.CodeActivity();
            this.handleDeleteOperation = new System.Workflow.Activities.CodeActivity();
            this.cancellationHandlerActivity1 = new System.Workflow.ComponentModel.CancellationHandlerActivity();
            this.faultHandlersActivity1 = new System.Workflow.ComponentModel.FaultHandlersActivity();
            this.ifElseActivity1 = new System.Workflow.Activities.IfElseActivity();
            this.initReadResource = new System.Workflow.Activities.CodeActivity();
            this.NoResultReturned = new System.Workflow.Activities.IfElseBranchActivity();
            this.ResultsFound = new System.Workflow.Activities.IfElseBranchActivity();
            this.Yes = new System.Workflow.Activities.IfElseBranchActivity();
            this.No = new System.Workflow.Activities.IfElseBranchActivity();
            this.CheckForResult = new System.Workflow.Activities.IfElseActivity();
            this.executePowershell = new System.Workflow.Activities.CodeActivity();
            this.getPowershellCmdLetScript = new System.Workflow.Activities.CodeActivity();
            this.resolveParameterValues = new System.Workflow.Activities.CodeActivity();
            this.IsOperationDelete = new System.Workflow.Activities.IfElseActivity();
            this.initReadWorkflowData = new System.Workflow.Activities.CodeActivity();
            this.currentRequestActivity1 = new Microsoft.ResourceManagement.Workflow.Activities.CurrentRequestActivity();
            this.ActivityIsDisabled = new System.Workflow.Activities.IfElseBranchActivity();
            this.ActivityIsEnabled = new System.Workflow.Activities.IfElseBranchActivity();
            this.WriteToEventLog = new System.Workflow.Activities.CodeActivity();
            this.CheckIfActivityIsEnabled = new System.Workflow.Activities.IfElseActivity();
            this.InitWorkflowActivity = new System.Workflow.Activities.CodeActivity();
            // 
            // logUpdateTargetTime
            // 
            this.logUpdateTargetTime.Name = "logUpdateTargetTime";
            this.logUpdateTargetTime.ExecuteCode += new System.EventHandler(this.logUpdateTargetTime_ExecuteCode);
            // 
            // updateResourceActivity1
            // 
            activitybind1.Name = "PowershellActivity";
            activitybind1.Path = "updateResourceActivity1_ActorId1";
            this.updateResourceActivity1.ApplyAuthorizationPolicy = false;
            this.updateResourceActivity1.Name = "updateResourceActivity1";
            activitybind2.Name = "PowershellActivity";
            activitybind2.Path = "updateResourceActivity1_ResourceId1";
            activitybind3.Name = "PowershellActivity";
            activitybind3.Path = "updateResourceActivity1_UpdateParameters1";
            this.updateResourceActivity1.SetBinding(Microsoft.ResourceManagement.Workflow.Activities.UpdateResourceActivity.ActorIdProperty, ((System.Workflow.ComponentModel.ActivityBind)(activitybind1)));
            this.updateResourceActivity1.SetBinding(Microsoft.ResourceManagement.Workflow.Activities.UpdateResourceActivity.ResourceIdProperty, ((System.Workflow.ComponentModel.ActivityBind)(activitybind2)));
            this.updateResourceActivity1.SetBinding(Microsoft.ResourceManagement.Workflow.Activities.UpdateResourceActivity.UpdateParametersProperty, ((System.Workflow.ComponentModel.ActivityBind)(activitybind3)));
            // 
            // loggNoReadResourceRequired
            // 
            this.loggNoReadResourceRequired.Name = "loggNoReadResourceRequired";
            this.loggNoReadResourceRequired.ExecuteCode += new System.EventHandler(this.loggNoReadResourceRequired_ExecuteCode);
            // 
            // loggReadTargetTime
            // 
            this.loggReadTargetTime.Name = "loggReadTargetTime";
            this.loggReadTargetTime.ExecuteCode += new System.EventHandler(this.loggReadTargetTime_ExecuteCode);
            // 
            // readResourceActivity1
            // 
            activitybind4.Name = "PowershellActivity";
            activitybind4.Path = "readResourceActivity1_ActorId1";
            this.readResourceActivity1.Name = "readResourceActivity1";
            activitybind5.Name = "PowershellActivity";
            activitybind5.Path = "readResourceActivity1_Resource1";
            activitybind6.Name = "PowershellActivity";
            activitybind6.Path = "readResourceActivity1_ResourceId1";
            activitybind7.Name = "PowershellActivity";
            activitybind7.Path = "readResourceActivity1_SelectionAttributes1";
            this.readResourceActivity1.SetBinding(Microsoft.ResourceManagement.Workflow.Activities.ReadResourceActivity.ActorIdProperty, ((System.Workflow.ComponentModel.ActivityBind)(activitybind4)));
            this.readResourceActivity1.SetBinding(Microsoft.ResourceManagement.Workflow.Activities.ReadResourceActivity.ResourceProperty, ((System.Workflow.ComponentModel.ActivityBind)(activitybind5)));
            this.readResourceActivity1.SetBinding(Microsoft.ResourceManagement.Workflow.Activities.ReadResourceActivity.ResourceIdProperty, ((System.Workflow.ComponentModel.ActivityBind)(activitybind6)));
            this.readResourceActivity1.SetBinding(Microsoft.ResourceManagement.Workflow.Activities.ReadResourceActivity.SelectionAttributesProperty, ((System.Workflow.ComponentModel.ActivityBind)(activitybind7)));
            // 
            // NoUpdatesFound
            // 
            this.NoUpdatesFound.Name = "NoUpdatesFound";
            // 
            // UpdatesFound
            // 
            this.UpdatesFound.Activities.Add(this.updateResourceActivity1);
            this.UpdatesFound.Activities.Add(this.logUpdateTargetTime);
            ruleconditionreference1.ConditionName = "ReadyForUpdateResource";
            this.UpdatesFound.Condition = ruleconditionreference1;
            this.UpdatesFound.Name = "UpdatesFound";
            // 
            // ifElseBranchActivity2
            // 
            this.ifElseBranchActivity2.Activities.Add(this.loggNoReadResourceRequired);
            this.ifElseBranchActivity2.Name = "ifElseBranchActivity2";
            // 
            // ifElseBranchActivity1
            // 
            this.ifElseBranchActivity1.Activities.Add(this.readResourceActivity1);
            this.ifElseBranchActivity1.Activities.Add(this.loggReadTargetTime);
            ruleconditionreference2.ConditionName = "readResourceRequired";
            this.ifElseBranchActivity1.Condition = ruleconditionreference2;
            this.ifElseBranchActivity1.Name = "ifElseBranchActivity1";
            // 
            // CheckForTargetUpdates
            // 
            this.CheckForTargetUpdates.Activities.Add(this.UpdatesFound);
            this.CheckForTargetUpdates.Activities.Add(this.NoUpdatesFound);
            this.CheckForTargetUpdates.Name = "CheckForTargetUpdates";
            // 
            // initUpdateTargetActivity
            // 
            this.initUpdateTargetActivity.Name = "initUpdateTargetActivity";
            this.initUpdateTargetActivity.ExecuteCode += new System.EventHandler(this.initUpdateTargetActivity_ExecuteCode);
            // 
            // handleDeleteOperation
            // 
            this.handleDeleteOperation.Name = "handleDeleteOperation";
            this.handleDeleteOperation.ExecuteCode += new System.EventHandler(this.handleDeleteOperation_ExecuteCode);
            // 
            // cancellationHandlerActivity1
            // 
            this.cancellationHandlerActivity1.Name = "cancellationHandlerActivity1";
            // 
            // faultHandlersActivity1
            // 
            this.faultHandlersActivity1.Name = "faultHandlersActivity1";
            // 
            // ifElseActivity1
            // 
            this.ifElseActivity1.Activities.Add(this.ifElseBranchActivity1);
            this.ifElseActivity1.Activities.Add(this.ifElseBranchActivity2);
            this.ifElseActivity1.Name = "ifElseActivity1";
            // 
            // initReadResource
            // 
            this.initReadResource.Name = "initReadResource";
            this.initReadResource.ExecuteCode += new System.EventHandler(this.initReadResource_ExecuteCode);
            // 
            // NoResultReturned
            // 
            this.NoResultReturned.Name = "NoResultReturned";
            // 
            // ResultsFound
            // 
            this.ResultsFound.Activities.Add(this.initUpdateTargetActivity);
            this.ResultsFound.Activities.Add(this.CheckForTargetUpdates);
            ruleconditionreference3.ConditionName = "returnedResults";
            this.ResultsFound.Condition = ruleconditionreference3;
            this.ResultsFound.Name = "ResultsFound";
            // 
            // Yes
            // 
            this.Yes.Activities.Add(this.handleDeleteOperation);
            this.Yes.Name = "Yes";
            // 
            // No
            // 
            this.No.Activities.Add(this.initReadResource);
            this.No.Activities.Add(this.ifElseActivity1);
            this.No.Activities.Add(this.faultHandlersActivity1);
            this.No.Activities.Add(this.cancellationHandlerActivity1);
            ruleconditionreference4.ConditionName = "currentRequestIsNotDelete";
            this.No.Condition = ruleconditionreference4;
            this.No.Name = "No";
            // 
            // CheckForResult
            // 
            this.CheckForResult.Activities.Add(this.ResultsFound);
            this.CheckForResult.Activities.Add(this.NoResultReturned);
            this.CheckForResult.Name = "CheckForResult";
            // 
            // executePowershell
            // 
            this.executePowershell.Name = "executePowershell";
            this.executePowershell.ExecuteCode += new System.EventHandler(this.executePowershell_ExecuteCode);
            // 
            // getPowershellCmdLetScript
            // 
            this.getPowershellCmdLetScript.Name = "getPowershellCmdLetScript";
            this.getPowershellCmdLetScript.ExecuteCode += new System.EventHandler(this.getPowershellCmdLetScript_ExecuteCode);
            // 
            // resolveParameterValues
            // 
            this.resolveParameterValues.Name = "resolveParameterValues";
            this.resolveParameterValues.ExecuteCode += new System.EventHandler(this.resolveParameterValues_ExecuteCode);
            // 
            // IsOperationDelete
            // 
            this.IsOperationDelete.Activities.Add(this.No);
            this.IsOperationDelete.Activities.Add(this.Yes);
            this.IsOperationDelete.Name = "IsOperationDelete";
            // 
            // initReadWorkflowData
            // 
            this.initReadWorkflowData.Name = "initReadWorkflowData";
            this.initReadWorkflowData.ExecuteCode += new System.EventHandler(this.initReadWorkflowData_ExecuteCode);
            // 
            // currentRequestActivity1
            // 
            activitybind8.Name = "PowershellActivity";
            activitybind8.Path = "currentRequestActivity1_CurrentRequest1";
            this.currentRequestActivity1.Name = "currentRequestActivity1";
            this.currentRequestActivity1.SetBinding(Microsoft.ResourceManagement.Workflow.Activities.CurrentRequestActivity.CurrentRequestProperty, ((System.Workflow.ComponentModel.ActivityBind)(activitybind8)));
            // 
            // ActivityIsDisabled
            // 
            this.ActivityIsDisabled.Name = "ActivityIsDisabled";
            // 
            // ActivityIsEnabled
            // 
            this.ActivityIsEnabled.Activities.Add(this.currentRequestActivity1);
            this.ActivityIsEnabled.Activities.Add(this.initReadWorkflowData);
            this.ActivityIsEnabled.Activities.Add(this.IsOperationDelete);
            this.ActivityIsEnabled.Activities.Add(this.resolveParameterValues);
            this.ActivityIsEnabled.Activities.Add(this.getPowershellCmdLetScript);
            this.ActivityIsEnabled.Activities.Add(this.executePowershell);
            this.ActivityIsEnabled.Activities.Add(this.CheckForResult);
            ruleconditionreference5.ConditionName = "IsEnabled";
            this.ActivityIsEnabled.Condition = ruleconditionreference5;
            this.ActivityIsEnabled.Name = "ActivityIsEnabled";
            // 
            // WriteToEventLog
            // 
            this.WriteToEventLog.Name = "WriteToEventLog";
            this.WriteToEventLog.ExecuteCode += new System.EventHandler(this.WriteToEventLog_ExecuteCode);
            // 
            // CheckIfActivityIsEnabled
            // 
            this.CheckIfActivityIsEnabled.Activities.Add(this.ActivityIsEnabled);
            this.CheckIfActivityIsEnabled.Activities.Add(this.ActivityIsDisabled);
            this.CheckIfActivityIsEnabled.Name = "CheckIfActivityIsEnabled";
            // 
            // InitWorkflowActivity
            // 
            this.InitWorkflowActivity.Name = "InitWorkflowActivity";
            this.InitWorkflowActivity.ExecuteCode += new System.EventHandler(this.InitWorkflowActivity_ExecuteCode);
            // 
            // PowershellActivity
            // 
            this.Activities.Add(this.InitWorkflowActivity);
            this.Activities.Add(this.CheckIfActivityIsEnabled);
            this.Activities.Add(this.WriteToEventLog);
            this.Name = "PowershellActivity";
            this.CanModifyActivities = false;

        }

        #endregion

        private System.Workflow.Activities.IfElseBranchActivity ifElseBranchActivity2;
        private System.Workflow.Activities.IfElseBranchActivity ifElseBranchActivity1;
        private System.Workflow.Activities.IfElseActivity ifElseActivity1;
        private System.Workflow.Activities.CodeActivity loggNoReadResourceRequired;
        private System.Workflow.ComponentModel.CancellationHandlerActivity cancellationHandlerActivity1;
        private System.Workflow.ComponentModel.FaultHandlersActivity faultHandlersActivity1;
        private System.Workflow.Activities.CodeActivity handleDeleteOperation;
        private System.Workflow.Activities.CodeActivity logUpdateTargetTime;
        private Microsoft.ResourceManagement.Workflow.Activities.UpdateResourceActivity updateResourceActivity1;
        private System.Workflow.Activities.IfElseBranchActivity NoUpdatesFound;
        private System.Workflow.Activities.IfElseBranchActivity UpdatesFound;
        private System.Workflow.Activities.IfElseActivity CheckForTargetUpdates;
        private System.Workflow.Activities.IfElseBranchActivity NoResultReturned;
        private System.Workflow.Activities.IfElseBranchActivity ResultsFound;
        private System.Workflow.Activities.IfElseActivity CheckForResult;
        private System.Workflow.Activities.CodeActivity initUpdateTargetActivity;
        private System.Workflow.Activities.CodeActivity getPowershellCmdLetScript;
        private System.Workflow.Activities.CodeActivity executePowershell;
        private System.Workflow.Activities.CodeActivity resolveParameterValues;
        private System.Workflow.Activities.CodeActivity loggReadTargetTime;
        private Microsoft.ResourceManagement.Workflow.Activities.ReadResourceActivity readResourceActivity1;
        private System.Workflow.Activities.IfElseBranchActivity Yes;
        private System.Workflow.Activities.IfElseBranchActivity No;
        private System.Workflow.Activities.IfElseActivity IsOperationDelete;
        private System.Workflow.Activities.CodeActivity initReadResource;
        private System.Workflow.Activities.CodeActivity WriteToEventLog;
        private Microsoft.ResourceManagement.Workflow.Activities.CurrentRequestActivity currentRequestActivity1;
        private System.Workflow.Activities.IfElseBranchActivity ActivityIsDisabled;
        private System.Workflow.Activities.IfElseBranchActivity ActivityIsEnabled;
        private System.Workflow.Activities.IfElseActivity CheckIfActivityIsEnabled;
        private System.Workflow.Activities.CodeActivity initReadWorkflowData;
        private System.Workflow.Activities.CodeActivity InitWorkflowActivity;
    }
}
