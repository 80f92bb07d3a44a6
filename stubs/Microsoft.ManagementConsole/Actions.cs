/*
 * Stand-in for the actions and status objects of the management console API (Microsoft.ManagementConsole):
 * actions pane items, and the status objects handed to the snap-in's handlers, whose text the console
 * shows. Handlers run synchronously; one that did not ask for manual completion is completed on return.
 */
using System;

namespace Microsoft.ManagementConsole
{
    public abstract class ActionsPaneItem
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public object Tag { get; set; }
    }

    public class Action : ActionsPaneItem
    {
        public Action(string displayName, string description, int imageIndex, object tag)
        {
            DisplayName = displayName;
            Description = description;
            ImageIndex = imageIndex;
            Tag = tag;
        }

        public int ImageIndex { get; set; }
    }

    public class ActionsPaneItemCollection : MmcCollection<ActionsPaneItem>
    {
    }

    public abstract class Status
    {
        private readonly SnapIn snapIn;
        private string text;

        internal Status(SnapIn snapIn)
        {
            this.snapIn = snapIn;
        }

        /// <summary>The last text reported; the console shows it in its status bar.</summary>
        public string Text
        {
            get { return text; }
            protected set
            {
                text = value;
                if (snapIn != null) snapIn.SetStatus(value);
            }
        }

        public bool IsCompleted { get; protected set; }

        internal void CheckSelection()
        {
            if (snapIn != null) snapIn.CheckSelection();
        }
    }

    public class SyncStatus : Status
    {
        internal SyncStatus(SnapIn snapIn) : base(snapIn)
        {
        }

        internal SyncStatus Finish()
        {
            IsCompleted = true;
            return this;
        }

        /// <summary>Runs a handler with a new status, then completes it and checks the selection.</summary>
        internal static SyncStatus Run(SnapIn snapIn, System.Action<SyncStatus> handler)
        {
            SyncStatus status = new SyncStatus(snapIn);
            handler(status);
            status.Finish().CheckSelection();
            return status;
        }
    }

    public class AsyncStatus : Status
    {
        internal AsyncStatus(SnapIn snapIn) : base(snapIn)
        {
        }

        public bool IsManualCompletion { get; private set; }

        /// <summary>The handler promises to call Complete itself.</summary>
        public void EnableManualCompletion()
        {
            IsManualCompletion = true;
        }

        public void ReportProgress(int workProcessed, int totalWork, string statusText)
        {
            Text = statusText;
        }

        public void Complete(string statusText, bool autoResume)
        {
            IsCompleted = true;
            Text = statusText;
        }

        internal AsyncStatus Finish()
        {
            if (!IsManualCompletion && !IsCompleted) IsCompleted = true;
            else if (!IsCompleted) Text = (Text == null ? "" : Text + " ") + "(not completed)";
            return this;
        }

        /// <summary>Runs a handler with a new status, then finishes it and checks the selection.</summary>
        internal static AsyncStatus Run(SnapIn snapIn, System.Action<AsyncStatus> handler)
        {
            AsyncStatus status = new AsyncStatus(snapIn);
            handler(status);
            status.Finish().CheckSelection();
            return status;
        }
    }
}
