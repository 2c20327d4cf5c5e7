// Stand-in for the FIM Portal's Microsoft.IdentityManagement.WebUI.Controls: the base of a workflow
// activity's settings form, a Web Forms composite control on Mono's System.Web. Only the members
// this project uses.
namespace Microsoft.IdentityManagement.WebUI.Controls
{
    using System.Collections.Generic;
    using System.Web.UI.WebControls;
    using System.Workflow.ComponentModel;
    using Microsoft.ResourceManagement.Workflow.Activities;

    public enum ActivitySettingsPartMode { Edit, View }

    /// <summary>A form's settings by name, kept by the portal between requests.</summary>
    public class ActivitySettingsPartData
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string name]
        {
            get
            {
                object value;
                return values.TryGetValue(name, out value) ? value : null;
            }
            set
            {
                values[name] = value;
            }
        }
    }

    /// <summary>The settings form of a workflow activity; the portal creates it by its type name.</summary>
    public abstract class ActivitySettingsPart : CompositeControl
    {
        public string LabelCssClass { get; set; }

        public string TextBoxCssClass { get; set; }

        public abstract string Title { get; }

        public abstract Activity GenerateActivityOnWorkflow(SequentialWorkflow workflow);

        public abstract void LoadActivitySettings(Activity activity);

        public abstract ActivitySettingsPartData PersistSettings();

        public abstract void RestoreSettings(ActivitySettingsPartData data);

        public abstract void SwitchMode(ActivitySettingsPartMode mode);

        public abstract bool ValidateInputs();
    }
}
