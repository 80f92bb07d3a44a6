/*
 * Displays a workflow diagram inside a panel: setting Xoml unloads any previous diagram, creates a
 * new design surface with this panel as its parent service provider, loads the markup through
 * WorkflowLoader, then docks the root designer's view. Service requests from the panel and the
 * designers are answered by the current design surface, or return null when no surface exists.
 * Disposing the panel unloads the diagram, tearing down its object graph, the surface and the view
 * in that order.
 */
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel.Compiler;

using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using WorkflowDesignerControl;

namespace ManageableServicesConsole.UserControls
{
    public sealed class WorkflowViewPanel : Panel, IServiceProvider
    {
        private WorkflowDesignSurface designSurface;
        private WorkflowView workflowView;
        private IDesignerHost designerHost;

        public WorkflowViewPanel()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnloadWorkflow();
            }

            base.Dispose(disposing);
        }


        public WorkflowView GetWorkflowView()
        {
            return this.workflowView;
        }

        /// <summary>
        /// The property can only be set, and every assignment replaces the displayed diagram.
        /// </summary>
        public string Xoml
        {
            set
            {
                LoadWorkflow(value);
            }
        }

        /// <summary>
        /// Returns null before the first load, so the first UnloadWorkflow finds no designer host
        /// and skips destroying an object graph.
        /// </summary>
        protected override object GetService(Type serviceType)
        {
            if (this.designSurface != null)
                return this.designSurface.GetService(serviceType);
            else
                return null;
        }

        /// <summary>
        /// Call only after a diagram has loaded, since workflowView is null until then.
        /// </summary>
        public void OnZoomChanged(int zoomFactor)
        {
            this.workflowView.Zoom = zoomFactor;
            this.workflowView.Update();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            // The view is also docked to fill, and this keeps its size in step with the panel's
            // during layout.
            if ((this.workflowView != null) && (!this.workflowView.IsDisposed))
            {
                this.workflowView.Width = this.Width;
                this.workflowView.Height = this.Height;
            }
        }

        internal void LoadWorkflow(String xoml)
        {
            // Layout stays suspended until the new view has been added and configured, and the old
            // diagram is unloaded before a new surface replaces it.
            this.SuspendLayout();

            UnloadWorkflow();

            this.designSurface = new WorkflowDesignSurface(this);
            WorkflowLoader loader = new WorkflowLoader(xoml);


            this.designSurface.BeginLoad(loader);
            this.designerHost = GetService(typeof(IDesignerHost)) as IDesignerHost;
            // If loading produced no root component or no root designer, the panel is left empty.
            if ((this.designerHost != null) && (this.designerHost.RootComponent != null))
            {
                IRootDesigner rootDesigner = this.designerHost.GetDesigner(this.designerHost.RootComponent) as IRootDesigner;
                if (rootDesigner != null)
                {
                    this.workflowView = rootDesigner.GetView(ViewTechnology.Default) as WorkflowView;
                    // The fixed size applies only until Dock Fill below sizes the view to the
                    // panel.
                    this.workflowView.Size = new System.Drawing.Size(650, 450);
                    this.Controls.Add(this.workflowView);
                    this.workflowView.Dock = System.Windows.Forms.DockStyle.Fill;
                    this.workflowView.TabIndex = 1;
                    this.workflowView.TabStop = true;
                    this.workflowView.HScrollBar.TabStop = false;
                    this.workflowView.VScrollBar.TabStop = false;
                    this.workflowView.Focus();
                    // Scales the diagram so that it fits in the visible area.
                    this.workflowView.FitToScreenSize();
                }
            }
            this.ResumeLayout(true);
        }

        private void UnloadWorkflow()
        {
            IDesignerHost designerHost = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
            // The object graph is destroyed while its host is still alive, before the surface that
            // owns the host is disposed.
            if ((designerHost != null) && (designerHost.Container.Components.Count > 0))
                WorkflowLoader.DestroyObjectGraphFromDesignerHost(designerHost, designerHost.RootComponent as System.Workflow.ComponentModel.Activity);

            if (this.designSurface != null)
            {
                this.designSurface.Dispose();
                this.designSurface = null;
            }
            if (this.workflowView != null)
            {
                this.Controls.Remove(this.workflowView);
                this.workflowView.Dispose();
                this.workflowView = null;
            }
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return this.GetService(serviceType);
        }
    }

    /// <summary>
    /// Registers a menu command service and a type provider that references the assembly containing
    /// string, so types used by the markup can be resolved; passing true promotes the type provider
    /// to the parent service container.
    /// </summary>
    internal sealed class WorkflowDesignSurface : DesignSurface
    {
        internal WorkflowDesignSurface(IServiceProvider serviceProvider)
        {
            ServiceContainer.AddService(typeof(IMenuCommandService), new MenuCommandService(ServiceContainer));

            TypeProvider typeProvider = new TypeProvider(serviceProvider);
            typeProvider.AddAssemblyReference(typeof(string).Assembly.Location);
            ServiceContainer.AddService(typeof(ITypeProvider), typeProvider, true);
        }
    }
}
