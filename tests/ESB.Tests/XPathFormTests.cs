/*
 * Tests two designer pieces: XpathUserControl, which selects in its tree view the node its XPath
 * finds and raises status events, and MediatorNameDropDownEditor, which lists mediator names drawn
 * from a service provider. Provider hands the editor a stub editor service and a Loader dictionary
 * that holds the mediators, and EditorService records the listed names and picks the last one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Workflow.ComponentModel.Design;
using System.Xml;
using MediatorActivityLibrary;
using MediatorActivityLibrary.UserControls;
using Xunit;

namespace ESB.Tests
{
    public class XPathFormTests
    {
        [Fact]
        public void XpathUserControlSelectsTheNodeTheXPathFindsAndReportsTheStatus()
        {
            List<string> statuses = new List<string>();
            using (XpathUserControl control = new XpathUserControl())
            {
                control.RaiseEventOnStatus += (sender, args) => statuses.Add(args.Status);
                // The XPath uses prefixes s and o, so these mappings give them meaning.
                control.Namespaces = new Dictionary<string, string> { { "s", "urn:soap" }, { "o", "urn:order" } };
                control.XmlDocument = "<s:Envelope xmlns:s='urn:soap'><s:Body><order xmlns='urn:order'><item>a</item><item>b</item></order></s:Body></s:Envelope>";
                control.XPath = "/s:Envelope/s:Body/o:order/o:item[2]";
                // Finds the inner panel by control name, searching all nested children, and takes
                // its tree view.
                TreeView tree = ((XmlNotepadPanelControl)control.Controls.Find("xmlNotepadPanelControl1", true)[0]).XmlNotepadForm.XmlTreeView;

                Assert.Equal("<item xmlns=\"urn:order\">b</item>", ((XmlNode)tree.SelectedNode.Tag).OuterXml);
                Assert.Equal("OK", statuses[statuses.Count - 1]);

                // Prefix x is not in Namespaces, so nothing is selected and the last status is not
                // "OK".
                control.XPath = "/s:Envelope/x:Body";
                Assert.Null(tree.SelectedNode);
                Assert.NotEqual("OK", statuses[statuses.Count - 1]);
            }
        }

        [Fact]
        public void MediatorNameDropDownEditorListsTheMediatorsNames()
        {
            string stylesheet = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'/>";
            MediatorElementCollection mediators = ServiceMediatorsSection.GetMediators(
                "<mediators><add name='first'>" + stylesheet + "</add><add name='second'>" + stylesheet + "</add></mediators>");
            EditorService editorService = new EditorService();
            // The editor asks the provider for its services, and the Loader hands over the
            // mediators parsed above.
            IServiceProvider provider = new Provider(editorService, new Loader(mediators));

            // EditorService selects the last item, so the edited value changes from "first" to
            // "second".
            object value = new MediatorNameDropDownEditor().EditValue(null, provider, "first");

            Assert.Equal(new[] { "first", "second" }, editorService.Names);
            Assert.Equal("second", value);
        }

        private class Loader : IDictionaryService
        {
            private readonly MediatorElementCollection _mediators;
            public Loader(MediatorElementCollection mediators) { _mediators = mediators; }
            /// <summary>
            /// Only the MediatorElementCollection type key yields the mediators; any other key
            /// gives null.
            /// </summary>
            public object GetValue(object key) { return Equals(key, typeof(MediatorElementCollection)) ? _mediators : null; }
            public object GetKey(object value) { return null; }
            public void SetValue(object key, object value) { }
        }

        private class Provider : IServiceProvider
        {
            private readonly object _editorService, _loader;
            public Provider(object editorService, object loader) { _editorService = editorService; _loader = loader; }
            public object GetService(Type serviceType)
            {
                // Any other service type yields null.
                return serviceType == typeof(IWindowsFormsEditorService) ? _editorService : serviceType == typeof(WorkflowDesignerLoader) ? _loader : null;
            }
        }

        // Picks the last name of the drop-down list
        private class EditorService : IWindowsFormsEditorService
        {
            public List<string> Names = new List<string>();
            public void DropDownControl(Control control)
            {
                ListBox listBox = (ListBox)control;
                foreach (object item in listBox.Items) Names.Add((string)item);
                // Selecting the last item is what makes the editor return that name.
                listBox.SelectedIndex = listBox.Items.Count - 1;
            }
            public void CloseDropDown() { }
            public DialogResult ShowDialog(Form dialog) { return DialogResult.None; }
        }
    }
}
