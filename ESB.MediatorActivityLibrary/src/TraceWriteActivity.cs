/*
 * Workflow activity that writes a checkpoint line to the trace, tagged with the current virtual
 * service context or "no context". With no Message, it traces one line built from Format and Text.
 * With a Message, it serialises the message as indented XML and traces that text under the same
 * checkpoint header. It then puts a fresh copy of the message back so later activities can still
 * read it. Format is applied as a composite format string whose {0} is filled with Text. Each run
 * ends with an empty trace line and closes immediately.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.ServiceModel.Channels;
using System.IO;
using System.Xml;
using ESB;
using System.Xml.Xsl;

namespace MediatorActivityLibrary
{
    /// <summary>
    /// TraceWrite Activity
    /// </summary>
    [ToolboxItem(typeof(ActivityToolboxItem))]
    [Designer(typeof(TraceWriteActivityDesigner), typeof(IDesigner))]
    public class TraceWriteActivity : Activity
    {
        /// <summary>
        /// Dependency properties for Text, Format and Message, so each can be set directly or bound
        /// to another activity's property.
        /// </summary>
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TraceWriteActivity));
        public static DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(string), typeof(TraceWriteActivity));
        public static DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(Message), typeof(TraceWriteActivity));

        #region Constructors

        public TraceWriteActivity()
        {            
            this.Name = "TraceWrite";
        }

        #endregion

        #region Properties

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Text Category")]
        [Description("Type text to display on the trace line")]
        public string Text
        {
            get
            {
                return ((string)(base.GetValue(TextProperty)));
            }
            set
            {
                base.SetValue(TextProperty, value);
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Text Category")]
        [Description("Format text to display on the trace line")]
        public string Format
        {
            get
            {
                return ((string)(base.GetValue(FormatProperty)));
            }
            set
            {
                base.SetValue(FormatProperty, value);
            }
        }

        [Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        Category("Message"),
        Description("UnTyped Message")]
        public Message Message
        {
            get
            {
                return ((Message)(base.GetValue(MessageProperty)));
            }
            set
            {
                base.SetValue(MessageProperty, value);
            }
        }
        #endregion

        #region Functions

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {            
            // The bracketed source falls back to this text when the execution context has no
            // VirtualServiceExtension.
            string source = "no context";   // by default, no context
            VirtualServiceExtension VS = VirtualServiceExtension.Current(executionContext);
            if (VS != null)
            {
                source = VS.ToString();
            }
            if (this.Message == null)
            {
                // The four branches cover every empty or non-empty combination of Format and Text;
                // null and empty strings are treated alike.
                if (string.IsNullOrEmpty(this.Format) && string.IsNullOrEmpty(this.Text))
                {
                    Trace.WriteLine(string.Format("[{0}] CHECKPOINT at {1}", source, this.Name));
                }
                else if (string.IsNullOrEmpty(this.Format) && ! string.IsNullOrEmpty(this.Text))
                {
                    Trace.WriteLine(string.Format("[{0}] CHECKPOINT at {1}: {2}", source, this.Name, this.Text));
                }
                else if(! string.IsNullOrEmpty(this.Format) && string.IsNullOrEmpty(this.Text))
                {
                    // Format is embedded in the header, and the result is used again as a format
                    // string. With no Text, its {0} is filled with an empty string, so Format
                    // "id={0}" gives "... CHECKPOINT at TraceWrite: id=".
                    Trace.WriteLine(string.Format(string.Format("[{0}] CHECKPOINT at {1}: {2}", source, this.Name, this.Format), string.Empty));
                }
                else if (! string.IsNullOrEmpty(this.Format) && ! string.IsNullOrEmpty(this.Text))
                {
                    // The same two-step formatting, with Text as the argument: Format "id={0}" and
                    // Text "42" give "[source] CHECKPOINT at TraceWrite: id=42".
                    Trace.WriteLine(string.Format(string.Format("[{0}] CHECKPOINT at {1}: {2}", source, this.Name, this.Format), this.Text));
                }
            }
            else
            {
                // The message is buffered because writing it out consumes it. One copy from the
                // buffer is serialised and another replaces Message.
                using (var messageCopy = this.Message.CreateBufferedCopy(Int32.MaxValue))
                {
                    using (StringWriter textWriter = new StringWriter())
                    {
                        using (XmlTextWriter xtw = new XmlTextWriter(textWriter) { Formatting = Formatting.Indented })
                        {
                            using (var writer = XmlDictionaryWriter.CreateDictionaryWriter(xtw))
                            {
                                // The message is written as a complete XML document through the
                                // indented XmlTextWriter into the StringWriter. Flush must come
                                // before the trace calls below read the StringWriter, or buffered
                                // output could be missing from the trace.
                                writer.WriteStartDocument();
                                messageCopy.CreateMessage().WriteMessage(writer);
                                writer.WriteEndDocument();
                                writer.Flush();
                                // Restores a readable message on the property, since the original
                                // was consumed by CreateBufferedCopy.
                                this.Message = messageCopy.CreateMessage();

                                if (string.IsNullOrEmpty(this.Format) && string.IsNullOrEmpty(this.Text))
                                {
                                    // Trace.WriteLine(object, string) traces the StringWriter's
                                    // text, which is the serialised XML, with the checkpoint line
                                    // as its category.
                                    Trace.WriteLine(textWriter, string.Format("[{0}] CHECKPOINT at {1}\r\n", source, this.Name));
                                }
                                if (string.IsNullOrEmpty(this.Format) && !string.IsNullOrEmpty(this.Text))
                                {
                                    Trace.WriteLine(textWriter, string.Format("[{0}] CHECKPOINT at {1}: {2}\r\n", source, this.Name, this.Text));
                                }
                                else if (!string.IsNullOrEmpty(this.Format) && string.IsNullOrEmpty(this.Text))
                                {
                                    Trace.WriteLine(textWriter, string.Format(string.Format("[{0}] CHECKPOINT at {1}: {2}\r\n", source, this.Name, this.Format), string.Empty));
                                }
                                else if (!string.IsNullOrEmpty(this.Format) && !string.IsNullOrEmpty(this.Text))
                                {
                                    Trace.WriteLine(textWriter, string.Format(string.Format("[{0}] CHECKPOINT at {1}: {2}\r\n", source, this.Name, this.Format), this.Text));
                                }
                            }
                        }
                    }
                }                        
            }
            // An empty line separates this checkpoint from the next trace entry in both branches.
            Trace.WriteLine(string.Empty);
            return ActivityExecutionStatus.Closed;
        }
        #endregion
    }

    /// <summary>
    /// Description for TraceWriteActivityDesigner.
    /// </summary>
    [ActivityDesignerThemeAttribute(typeof(TraceWriteActivityTheme))]
    public sealed class TraceWriteActivityDesigner : ActivityDesigner
    {
    }
}
