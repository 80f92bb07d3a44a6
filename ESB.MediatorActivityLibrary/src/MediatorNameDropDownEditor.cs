/*
 * Property-grid editor that offers the service's mediator names as a drop-down list. EditValue
 * asks the editor service to show a ListBox filled by GetMediatorNames. That method asks each
 * given service provider for the workflow loader as an IDictionaryService and reads its
 * MediatorElementCollection entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Workflow.ComponentModel.Design;
using ESB;

namespace MediatorActivityLibrary
{
    /// <summary>
    /// A drop-down list of the service's mediator names. At design time the workflow loader
    /// (an IDictionaryService) answers typeof(MediatorElementCollection) with the service's mediators.
    /// </summary>
    public class MediatorNameDropDownEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext typeDescriptorContext)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext typeDescriptorContext, IServiceProvider serviceProvider, object value)
        {
            IWindowsFormsEditorService editorService = serviceProvider == null ? null : serviceProvider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            // Without a Windows Forms editor service, for example outside the property grid,
            // nothing can drop down, so the value is returned unchanged.
            if (editorService == null)
            {
                return value;
            }

            ListBox listBox = new ListBox() { BorderStyle = BorderStyle.None };
            foreach (string name in GetMediatorNames(typeDescriptorContext, serviceProvider))
            {
                listBox.Items.Add(name);
            }
            listBox.SelectedItem = value;
            listBox.Click += (object sender, EventArgs e) => editorService.CloseDropDown();
            // DropDownControl blocks until the drop-down closes, either by a click on an item or
            // by the user dismissing it. If nothing is selected, for instance because the old
            // value is not in the list, the old value is kept.
            editorService.DropDownControl(listBox);
            return listBox.SelectedItem ?? value;
        }

        private static IEnumerable<string> GetMediatorNames(params IServiceProvider[] providers)
        {
            foreach (IServiceProvider provider in providers)
            {
                IDictionaryService dictionaryService = provider == null ? null : provider.GetService(typeof(WorkflowDesignerLoader)) as IDictionaryService;
                MediatorElementCollection mediators = dictionaryService == null ? null : dictionaryService.GetValue(typeof(MediatorElementCollection)) as MediatorElementCollection;
                if (mediators != null)
                {
                    foreach (MediatorElement mediator in mediators)
                    {
                        yield return mediator.Name;
                    }
                    // The first provider that yields a collection wins, so the service provider is
                    // consulted only when the context has none and no name is listed twice. If
                    // neither has one, the list is empty.
                    yield break;
                }
            }
        }
    }
}
