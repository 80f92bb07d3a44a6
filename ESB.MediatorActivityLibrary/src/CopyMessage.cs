/*
 * Workflow activity that turns one WCF message into two readable copies. Execute buffers
 * MessageInput once, then stores one fresh message from the buffer back into MessageInput and
 * another into MessageOutput, so the step holding the input and the step bound to the output can
 * each read a message. A missing input throws instead of producing a copy. Otherwise the activity
 * traces start, stop and the copied message, then closes at once. The attributes attach the
 * toolbox entry, CopyMessageValidator and the blue-themed designer.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using System.ServiceModel.Channels;
using ESB;
using System.Xml.Xsl;

namespace MediatorActivityLibrary
{
    /// <summary>
    /// CopyMessage Activity
    /// </summary>
    [ToolboxItem(typeof(ActivityToolboxItem))]
    [ActivityValidator(typeof(CopyMessageValidator))]
    [Designer(typeof(CopyMessageActivityDesigner), typeof(IDesigner))]
    public class CopyMessage : Activity
    {
        /// <summary>
        /// Workflow dependency properties back MessageInput and MessageOutput, so either side can
        /// be set through an activity binding as well as in code.
        /// </summary>
        public static DependencyProperty MessageInputProperty = DependencyProperty.Register("MessageInput", typeof(Message), typeof(CopyMessage));
        public static DependencyProperty MessageOutputProperty = DependencyProperty.Register("MessageOutput", typeof(Message), typeof(CopyMessage));

        #region Constructors

        public CopyMessage()
        {            
            this.Name = "CopyMessage";
        }

        #endregion

        #region Properties

        [ValidationOption(ValidationOption.Required)]
        [Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        Category("Message"),
        Description("UnTyped Message input - before transform")]
        public Message MessageInput
        {
            get
            {
                return ((Message)(base.GetValue(MessageInputProperty)));
            }
            set
            {
                base.SetValue(MessageInputProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        [Browsable(true), 
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), 
        Category("Message"), 
        Description("UnTyped Message output - after transform")]
        public Message MessageOutput
        {
            get
            {
                return ((Message)(base.GetValue(MessageOutputProperty)));
            }
            set
            {
                base.SetValue(MessageOutputProperty, value);
            }
        }
        #endregion

        #region Functions

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // display message ...
            EsbTrace.Event(TraceEventType.Start, 0, "{0}: CopyMessage", this.Name);
            VirtualServiceExtension VS = VirtualServiceExtension.Current(executionContext);

            XslCompiledTransform transform = new XslCompiledTransform(false);
            // Validation accepts a binding in place of a value, so the input can still be null at
            // run time; the error is traced and then thrown.
            if (this.MessageInput == null)
            {
                string err = string.Format("Missing InputMessage in the activity '{0}'", this.Name);
                Trace.WriteLine(err);
                throw new Exception(err);
            }

            // buffer the message and created a copy
            using (var messageCopy = this.MessageInput.CreateBufferedCopy(int.MaxValue))
            {
                // Buffering reads the original message, and a WCF message can be read only once.
                // The input is therefore replaced with a new instance from the buffer for any
                // later reader.
                this.MessageInput = messageCopy.CreateMessage();
                this.MessageOutput = messageCopy.CreateMessage();
            }
            EsbTrace.Event(TraceEventType.Stop, 0, "{0}: CopyMessage", this.Name);
            // The output message's text is traced under a header that names the virtual service
            // context and this activity.
            Trace.WriteLine(this.MessageOutput, string.Format("[{0}] {1}: Message has been copied\r\n", VS, this.Name));
            Trace.WriteLine(string.Empty);
            return ActivityExecutionStatus.Closed;
        }

        #endregion
    }
}
