/*
 * Drives the management console snap-in through its workflow designer, rules editor and mediator
 * designer views, against a repository holding one service row per test, and checks both what the
 * views show and what is stored back. AddService inserts the row and walks the scope tree by
 * topic, name and version to reach that service's node. Run invokes an actions-pane action by its
 * tag, wrapped in Answer with DialogResult.Yes. Stored reads the row through a separate data
 * context, so assertions see what was committed. The snapIn, repository and boxes members are
 * inherited from ConsoleTestBase.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ManageableServicesConsole;
using ManageableServicesConsole.ApplicationModel;
using ManageableServicesConsole.Views;
using MediatorActivityLibrary;
using Microsoft.ManagementConsole;
using Xunit;
using Action = Microsoft.ManagementConsole.Action;

namespace ESB.Tests
{
    // The console's workflow, rules and mediator designer views, driven as its window does on a repository folder of their own.
    [Collection("Console")]
    public class ConsoleWorkflowTests : ConsoleTestBase
    {
        /// <summary>
        /// Maps the default workflow XAML namespace, the x prefix and an ns0 prefix for the
        /// MediatorActivityLibrary assembly, so roots and bodies built by Xoml can use ns0:
        /// activities.
        /// </summary>
        private const string Namespaces = "xmlns='http://schemas.microsoft.com/winfx/2006/xaml/workflow' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' xmlns:ns0='clr-namespace:MediatorActivityLibrary;Assembly=ESB.MediatorActivityLibrary'";
        /// <summary>
        /// Holds one mediator, greet, whose stylesheet declares a single parameter, who;
        /// CreateMessage later lists exactly that one parameter.
        /// </summary>
        private const string Mediators = "<mediators><add name='greet'><xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:param name='who'/>"
            + "<xsl:template match='/'><hello><xsl:value-of select='$who'/></hello></xsl:template></xsl:stylesheet></add></mediators>";

        #region Helpers

        /// <summary>
        /// The root always carries x:Name Order and Topic Orders, matching the row AddService
        /// inserts. Only the version varies: Xoml("ns0:WorkflowIntegrator", "2.0", "") yields a
        /// root whose version differs from the row's 1.0.
        /// </summary>
        private static string Xoml(string root, string version, string body)
        {
            return "<" + root + " x:Name='Order' Topic='Orders' Version='" + version + "' " + Namespaces + ">" + body + "</" + root + ">";
        }

        /// <summary>
        /// Passing null for rules leaves the rules column null. Stored and the tree walk both use
        /// Single, so the repository must hold only this one service.
        /// </summary>
        private ScopeNode AddService(string xoml, string rules)
        {
            repository.Services.InsertOnSubmit(new Service { id = Guid.NewGuid(), topic = "Orders", name = "Order", version = "1.0", authoring = (byte)AuthoringType.XomlWorkflowService,
                createdDT = DateTime.Now, xoml = XElement.Parse(xoml), rules = rules == null ? null : XElement.Parse(rules), xslt = XElement.Parse(Mediators) });
            repository.SubmitChanges();
            // Each level is expanded before its children are searched, as a user would do in the
            // window. Single throws if a name is missing or appears twice.
            ScopeNode node = snapIn.RootNode.Children.OfType<ServicesNode>().Single();
            foreach (string name in new[] { "Orders", "Order", "1.0" })
            {
                node.Expand();
                node = node.Children.Single(n => n.DisplayName == name);
            }
            // The version node is expanded once more so that callers can pick its xoml, rules and
            // xslt children.
            node.Expand();
            return node;
        }

        private AsyncStatus Run(ScopeNode node, string tag)
        {
            // First throws when no action has this tag. Callers check IsCompleted on the returned
            // status to see that the action finished.
            return Answer(DialogResult.Yes, () => node.InvokeAction(node.ActionsPaneItems.OfType<Action>().First(a => (string)a.Tag == tag)));
        }

        private static T Find<T>(Control control) where T : Control
        {
            // Searches depth-first in pre-order: it returns the control itself if it matches,
            // otherwise the first match among its descendants, or null if there is none.
            return control is T ? (T)control : control.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(c => c != null);
        }

        private Service Stored()
        {
            // A new context on the same connection string reads the row as stored, not the test
            // context's own entity.
            return new RepositoryDataContext(repository.Connection.ConnectionString).Services.Single();
        }

        #endregion

        [Fact] // job 14
        public void WorkflowLoadsIntoTheDesignerSavesReloadsAndValidates()
        {
            ScopeNode xoml = AddService(Xoml("ns0:WorkflowIntegrator", "1.0", "<ns0:CreateMessage x:Name='create' />"), null).Children.Single(n => n.DisplayName == "xoml");
            snapIn.SelectScopeNode(xoml);
            XomlDesignerFormView view = Assert.IsType<XomlDesignerFormView>(snapIn.CurrentView);
            // Nodes[0] is the workflow root, and its first child is the create activity.
            TreeNode createNode = Find<TreeView>(view.Control).Nodes[0].Nodes[0];
            CreateMessage create = Assert.IsType<CreateMessage>(createNode.Tag);
            Assert.NotEqual(IntPtr.Zero, createNode.TreeView.Handle); // as in the window: a tree with a handle reports its selection
            createNode.TreeView.SelectedNode = createNode;
            Assert.Same(create, Find<PropertyGrid>(view.Control).SelectedObject);

            // CreateMessage's designer asks the loader for the mediator's parameters.
            TypeDescriptor.GetProperties(create)["MediatorName"].SetValue(create, "greet");
            // Setting MediatorName through its property descriptor is what makes the parameters
            // appear. With greet selected, the single parameter is who.
            Assert.Equal("who", create.Parameters.Single().ParameterName);
            Assert.Contains("who", view.Validate()); // the parameter has no value yet
            // Once loaded, the parameter is exposed as a property named after it.
            TypeDescriptor.GetProperties(create)["who"].SetValue(create, "world");

            Assert.True(Run(xoml, "SaveXoml").IsCompleted);
            // The saved root's only child is the create activity.
            XElement saved = Stored().xoml.Elements().Single();
            Assert.Equal(new[] { "create", "greet" }, new[] { (string)saved.Attribute(XName.Get("Name", "http://schemas.microsoft.com/winfx/2006/xaml")), (string)saved.Attribute("MediatorName") });
            // The parameter's value is stored as a WorkflowParameterBinding whose ParameterName is
            // who.
            Assert.Equal("world", (string)saved.Descendants().Single(e => e.Name.LocalName == "WorkflowParameterBinding" && (string)e.Attribute("ParameterName") == "who").Attribute("Value"));

            Run(xoml, "ReloadXoml");
            // A reload rebuilds the tree, so the activity object has to be fetched again.
            create = (CreateMessage)Find<TreeView>(view.Control).Nodes[0].Nodes[0].Tag;
            Assert.Equal(new[] { "greet", "world" }, new[] { create.MediatorName, (string)create.Parameters["who"].Value });
            // Clearing boxes first means only the message box raised by validation is counted.
            boxes.Clear();
            Run(xoml, "ValidateXoml");
            Assert.Equal("", view.Validate().Trim());
            Assert.Equal(new[] { "Validate xoml" }, boxes);

            // Editing the row through the test's context and submitting it changes what the next
            // reload reads.
            Service service = repository.Services.Single();
            service.xoml = XElement.Parse(Xoml("ns0:WorkflowIntegrator", "1.0", "<ns0:NoSuchActivity x:Name='bad' />"));
            repository.SubmitChanges();
            Run(xoml, "ReloadXoml"); // the loader's errors are shown
            // Load errors appear in the textBoxErrors control, not in an exception.
            Assert.Contains("Type 'NoSuchActivity' not found", view.Control.Controls.Find("textBoxErrors", true).Single().Text);

            // A branch's properties are in the grid, set there and saved.
            service.xoml = XElement.Parse(Xoml("ns0:WorkflowIntegrator", "1.0", "<ns0:XPathIfElse x:Name='route'><ns0:XPathIfElseBranch x:Name='first' /></ns0:XPathIfElse>"));
            repository.SubmitChanges();
            Run(xoml, "ReloadXoml");
            // Path to the first branch: workflow root, then XPathIfElse, then that branch.
            TreeNode branchNode = Find<TreeView>(view.Control).Nodes[0].Nodes[0].Nodes[0];
            Assert.NotEqual(IntPtr.Zero, branchNode.TreeView.Handle);
            branchNode.TreeView.SelectedNode = branchNode;
            GridItem root = Find<PropertyGrid>(view.Control).SelectedGridItem;
            // Climbs to the grid's root so that every category can be reached, not only the
            // selected item's own.
            while (root.Parent != null)
                root = root.Parent;
            // Collects the properties under each category, keyed by label; ToDictionary throws if
            // two labels are the same.
            Dictionary<string, GridItem> items = root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>()).ToDictionary(i => i.Label);
            Assert.Contains("Condition", items.Keys);
            // Sets the value through the grid's descriptor on the branch object, as an edit in the
            // grid would.
            items["MatchElement"].PropertyDescriptor.SetValue(branchNode.Tag, MatchElementType.Body);
            items["XPath"].PropertyDescriptor.SetValue(branchNode.Tag, "/order");
            Run(xoml, "SaveXoml");
            XElement branch = Stored().xoml.Descendants().Single(e => e.Name.LocalName == "XPathIfElseBranch");
            Assert.Equal(new[] { "Body", "/order" }, new[] { (string)branch.Attribute("MatchElement"), (string)branch.Attribute("XPath") });

            // Version 2.0 against the row's 1.0 should make validation report a mismatch.
            service.xoml = XElement.Parse(Xoml("ns0:WorkflowIntegrator", "2.0", ""));
            repository.SubmitChanges();
            Run(xoml, "ReloadXoml");
            Assert.Contains("versions are different", view.Validate());
            // A root that is not a WorkflowIntegrator should be rejected by validation.
            service.xoml = XElement.Parse("<SequenceActivity x:Name='Order' " + Namespaces + " />");
            repository.SubmitChanges();
            Run(xoml, "ReloadXoml");
            Assert.Contains("must be 'WorkflowIntegrator'", view.Validate());
        }

        [Fact] // job 15
        public void RulesUnderTheWorkflowLoadSaveAndReload()
        {
            // Minimal rules document: one RuleDefinitions element with empty Conditions.
            string rules = "<RuleDefinitions xmlns='http://schemas.microsoft.com/winfx/2006/xaml/workflow'><RuleDefinitions.Conditions /></RuleDefinitions>";
            ScopeNode xoml = AddService(Xoml("ns0:WorkflowIntegrator", "1.0", ""), rules).Children.Single(n => n.DisplayName == "xoml");
            ScopeNode rulesNode = xoml.Children.Single(n => n.DisplayName == "rules");
            snapIn.SelectScopeNode(rulesNode);
            Assert.IsType<RulesFormView>(snapIn.CurrentView);
            // The rules view hosts an XmlNotepadForm inside its RulesUserControl, and the test
            // edits through that form.
            Microsoft.XmlNotepad.XmlNotepadForm notepad = ((RulesUserControl)((FormView)snapIn.CurrentView).Control).XmlNotepadForm;
            Assert.Contains("RuleDefinitions.Conditions", notepad.GetCurrentXmlDocument);

            // Adds a single condition named Mex, so its name can be looked for after save and
            // reload.
            notepad.LoadXmlDocument(rules.Replace("<RuleDefinitions.Conditions />", "<RuleDefinitions.Conditions><RuleExpressionCondition Name='Mex' /></RuleDefinitions.Conditions>"));
            Assert.True(Run(rulesNode, "SaveRules").IsCompleted);
            Assert.Contains("Mex", Stored().rules.ToString());
            // Overwriting the editor first proves that the reload restores Mex from the stored
            // row.
            notepad.LoadXmlDocument("<other/>");
            Run(rulesNode, "ReloadRules");
            Assert.Contains("Mex", notepad.GetCurrentXmlDocument);

            snapIn.SelectScopeNode(xoml); // saving the workflow keeps the rules
            Run(xoml, "SaveXoml");
            Assert.Contains("Mex", Stored().rules.ToString());
        }

        [Fact] // job 19
        public void MessageMediatorDesignerLooksForItsMapperAtAFixedPathAndStaysEmpty()
        {
            // The xslt child node of the service leads to the mediator views.
            ScopeNode xslt = AddService(Xoml("ns0:WorkflowIntegrator", "1.0", ""), null).Children.Single(n => n.DisplayName == "xslt");
            snapIn.SelectScopeNode(xslt);
            using (TraceCapture trace = new TraceCapture())
            {
                snapIn.ShowView(1); // Message Mediator Designer
                MessageMediatorDesignerControl control = (MessageMediatorDesignerControl)((FormView)Assert.IsType<MessageMediatorDesignerFormView>(snapIn.CurrentView)).Control;
                // The designer panel must stay without child controls.
                Assert.Empty(control.Controls.Find("panelDesigner", true).Single().Controls);
                // The trace names the mapper executable it looked for.
                Assert.Contains("XsltMapper.exe", trace.Text);
            }
        }
    }
}
