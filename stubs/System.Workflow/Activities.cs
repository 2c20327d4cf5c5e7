// Stand-in for Windows Workflow Foundation 3's System.Workflow.Activities and
// System.Workflow.Activities.Rules: sequences, code activities, if/else branches and declarative
// rule conditions, run synchronously. Only the members this project calls, plus Run, by which a
// host starts a workflow.
namespace System.Workflow.Activities
{
    using System.Workflow.ComponentModel;

    public class SequenceActivity : CompositeActivity
    {
        /// <summary>Runs the children in order.</summary>
        protected internal override void Execute()
        {
            // Children run inline on the caller's thread, and an exception stops the loop and
            // skips the later children; Windows Workflow instead schedules activities through its
            // runtime and hands faults to fault handlers.
            foreach (Activity activity in Activities)
            {
                activity.Execute();
            }
        }
    }

    public class SequentialWorkflowActivity : SequenceActivity
    {
        /// <summary>Runs the workflow to its end, or until a step throws.</summary>
        public void Run()
        {
            Execute();
        }
    }

    public class CodeActivity : Activity
    {
        public event EventHandler ExecuteCode;

        protected internal override void Execute()
        {
            if (ExecuteCode != null)
            {
                ExecuteCode(this, EventArgs.Empty);
            }
        }
    }

    public abstract class ActivityCondition
    {
        public abstract bool Evaluate(Activity activity, IServiceProvider provider);
    }

    public class IfElseBranchActivity : SequenceActivity
    {
        public ActivityCondition Condition { get; set; }
    }

    public class IfElseActivity : CompositeActivity
    {
        /// <summary>Runs the first branch whose condition holds or that has none.</summary>
        protected internal override void Execute()
        {
            foreach (IfElseBranchActivity branch in Activities)
            {
                if (branch.Condition == null || branch.Condition.Evaluate(branch, null))
                {
                    branch.Execute();
                    return;
                }
            }
        }
    }
}

namespace System.Workflow.Activities.Rules
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Workflow.ComponentModel;
    using System.Xml.Linq;

    /// <summary>
    /// The condition of that name in the declaring activity's rules: the resource
    /// "Namespace.Type.rules" (RuleDefinitions XAML) embedded in the activity's assembly.
    /// </summary>
    public class RuleConditionReference : ActivityCondition
    {
        private static readonly Dictionary<Type, XDocument> rules = new Dictionary<Type, XDocument>();

        public string ConditionName { get; set; }

        public override bool Evaluate(Activity activity, IServiceProvider provider)
        {
            XDocument definitions = null;
            while (activity != null && (definitions = Rules(activity.GetType())) == null)
            {
                activity = activity.Parent;
            }
            if (activity == null)
            {
                throw new InvalidOperationException("No rules hold the condition " + ConditionName + ".");
            }
            XElement condition = definitions.Descendants().Single(e => e.Name.LocalName == "RuleExpressionCondition" && (string)e.Attribute("Name") == ConditionName);
            return (bool)Value(Child(condition, "Expression"), activity);
        }

        private static XDocument Rules(Type type)
        {
            lock (rules)
            {
                XDocument document;
                if (!rules.TryGetValue(type, out document))
                {
                    using (var stream = type.Assembly.GetManifestResourceStream(type.FullName + ".rules"))
                    {
                        document = stream == null ? null : XDocument.Load(stream);
                    }
                    rules[type] = document;
                }
                return document;
            }
        }

        /// <summary>The expression inside the property element Parent.property, or null.</summary>
        private static XElement Child(XElement parent, string property)
        {
            XElement element = parent.Elements().SingleOrDefault(e => e.Name.LocalName == parent.Name.LocalName + "." + property);
            return element == null ? null : element.Elements().Single();
        }

        /// <summary>Evaluates the CodeDom expression kinds that the rules use.</summary>
        private static object Value(XElement expression, Activity self)
        {
            switch (expression.Name.LocalName)
            {
                case "CodeThisReferenceExpression":
                    return self;
                case "CodePropertyReferenceExpression":
                    object target = Value(Child(expression, "TargetObject"), self);
                    return target.GetType().GetProperty((string)expression.Attribute("PropertyName")).GetValue(target, null);
                case "CodePrimitiveExpression":
                    XElement value = Child(expression, "Value");
                    return value == null ? null : Convert.ChangeType(value.Value, Type.GetType("System." + value.Name.LocalName));
                case "CodeBinaryOperatorExpression":
                    object left = Value(Child(expression, "Left"), self);
                    object right = Value(Child(expression, "Right"), self);
                    switch ((string)expression.Attribute("Operator"))
                    {
                        case "ValueEquality":
                            return Equals(left, right);
                        case "IdentityInequality":
                            return !ReferenceEquals(left, right);
                    }
                    break;
            }
            // Only this-references, property references, primitives and the ValueEquality and
            // IdentityInequality operators are evaluated, and any other kind throws, whereas
            // Windows Workflow rules evaluate the full expression set.
            throw new NotSupportedException("Rule expression not supported: " + expression.Name.LocalName + " " + (string)expression.Attribute("Operator"));
        }
    }
}
