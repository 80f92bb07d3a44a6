/*
 * Stand-in for the WF 3.x markup serializer (System.Workflow.ComponentModel.Serialization): reads XOML
 * into activities and writes activities back as XOML that it reads. Element names map to types
 * through 'clr-namespace:N;Assembly=A' (assemblies named
 * System.Workflow* and System.WorkflowServices map to this stand-in) and the workflow namespace;
 * attributes and property elements set members; x:Name names; {ActivityBind ...}, {x:Null} and
 * {x:Type ...} are read; Owner.Property elements of another type set attached properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace System.Workflow.ComponentModel.Serialization
{
    public class WorkflowMarkupSerializer
    {
        private const string WorkflowNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/workflow";
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] workflowNamespaces = { "System.Workflow.ComponentModel", "System.Workflow.Activities" };

        public object Deserialize(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            return ReadObject(XElement.Load(reader));
        }

        /// <summary>Writes the object as XOML that Deserialize reads back: x:Name, members that differ from a new
        /// instance's (bindings, {x:Null}, {x:Type}), lists and objects as property elements, child activities.</summary>
        public void Serialize(XmlWriter writer, object obj)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (obj == null)
                throw new ArgumentNullException("obj");
            Dictionary<string, string> prefixes = new Dictionary<string, string>();
            XElement root = WriteObject(obj, prefixes);
            root.Add(new XAttribute("xmlns", WorkflowNamespace), new XAttribute(XNamespace.Xmlns + "x", XamlNamespace));
            foreach (KeyValuePair<string, string> prefix in prefixes)
                root.Add(new XAttribute(XNamespace.Xmlns + prefix.Value, prefix.Key));
            root.WriteTo(writer);
        }

        private static XNamespace NamespaceOf(Type type, Dictionary<string, string> prefixes)
        {
            if (type.Assembly == typeof(Activity).Assembly && workflowNamespaces.Contains(type.Namespace))
                return WorkflowNamespace;
            string uri = "clr-namespace:" + type.Namespace + ";Assembly=" + type.Assembly.FullName;
            if (!prefixes.ContainsKey(uri))
                prefixes.Add(uri, "ns" + prefixes.Count);
            return uri;
        }

        private static XElement WriteObject(object obj, Dictionary<string, string> prefixes)
        {
            Type type = obj.GetType();
            XNamespace ns = NamespaceOf(type, prefixes);
            XElement element = new XElement(ns + type.Name);
            Activity activity = obj as Activity;
            if (activity != null && activity.Name != null)
                element.Add(new XAttribute(XName.Get("Name", XamlNamespace), activity.Name));
            object fresh = type.GetConstructor(Type.EmptyTypes) == null ? null : Activator.CreateInstance(type);
            DependencyObject dependencyObject = obj as DependencyObject;
            List<KeyValuePair<DependencyProperty, object>> set = dependencyObject == null ? new List<KeyValuePair<DependencyProperty, object>>() : dependencyObject.Values.ToList();
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                DesignerSerializationVisibilityAttribute visibility = (DesignerSerializationVisibilityAttribute)Attribute.GetCustomAttribute(property, typeof(DesignerSerializationVisibilityAttribute));
                if (property.GetIndexParameters().Length > 0 || !property.CanRead || (visibility != null && visibility.Visibility == DesignerSerializationVisibility.Hidden)
                    || (activity != null && property.Name == "Name") || (obj is CompositeActivity && property.Name == "Activities"))
                    continue;
                DependencyProperty dp = set.Select(p => p.Key).FirstOrDefault(p => p.Name == property.Name && !p.IsAttached);
                object value, initial;
                try
                {
                    if (dp != null)
                    {
                        value = dependencyObject.GetValueBase(dp);
                        initial = fresh == null ? dp.DefaultMetadata.DefaultValue : ((DependencyObject)fresh).GetValueBase(dp);
                    }
                    else if (dependencyObject != null && DependencyProperty.FromName(property.Name, type) != null && !(property.GetValue(obj, null) is IList))
                        continue; // a dependency property left at its default
                    else
                    {
                        value = property.GetValue(obj, null);
                        initial = fresh == null ? null : property.GetValue(fresh, null);
                    }
                }
                catch (Exception)
                {
                    continue;
                }
                IList list = value as IList;
                if (list != null && !list.IsReadOnly && !(value is Array))
                {
                    if (list.Count > 0)
                        element.Add(new XElement(ns + (type.Name + "." + property.Name), list.Cast<object>().Select(item => WriteObject(item, prefixes))));
                }
                else if ((dp != null || property.GetSetMethod() != null) && !Equals(value, initial))
                    WriteMember(element, ns + (type.Name + "." + property.Name), property.Name, value, prefixes);
            }
            foreach (KeyValuePair<DependencyProperty, object> attached in set.Where(p => p.Key.IsAttached && !p.Key.IsEvent && !p.Key.OwnerType.IsInstanceOfType(obj) && p.Value != null))
            {
                XName name = NamespaceOf(attached.Key.OwnerType, prefixes) + (attached.Key.OwnerType.Name + "." + attached.Key.Name);
                string text = WriteValue(attached.Value, element, prefixes);
                element.Add(text == null ? new XElement(name, WriteObject(attached.Value, prefixes)) : new XElement(name, text));
            }
            CompositeActivity composite = obj as CompositeActivity;
            if (composite != null)
                foreach (Activity child in composite.Activities)
                    element.Add(WriteObject(child, prefixes));
            return element;
        }

        /// <summary>A value as attribute text when it has one, else as a property element holding the object.</summary>
        private static void WriteMember(XElement element, XName propertyElement, string name, object value, Dictionary<string, string> prefixes)
        {
            string text = WriteValue(value, element, prefixes);
            if (text != null)
                element.Add(new XAttribute(name, text));
            else if (!value.GetType().IsGenericType && value.GetType().GetConstructor(Type.EmptyTypes) != null)
                element.Add(new XElement(propertyElement, WriteObject(value, prefixes)));
        }

        /// <summary>The attribute text of a value: a markup extension or a string; null for an object without one.</summary>
        private static string WriteValue(object value, XElement scope, Dictionary<string, string> prefixes)
        {
            if (value == null)
                return "{x:Null}";
            ActivityBind bind = value as ActivityBind;
            if (bind != null)
                return "{ActivityBind " + bind.Name + (bind.Path == null ? "" : ",Path=" + bind.Path) + "}";
            Type type = value as Type;
            if (type != null)
            {
                XNamespace ns = NamespaceOf(type, prefixes);
                return "{x:Type " + (ns == WorkflowNamespace ? "" : prefixes[ns.NamespaceName] + ":") + type.Name + "}";
            }
            string text = value as string;
            if (text == null)
            {
                TypeConverter converter = TypeDescriptor.GetConverter(value.GetType());
                if (!converter.CanConvertFrom(typeof(string)) || !converter.CanConvertTo(typeof(string)))
                    return null;
                text = converter.ConvertToString(null, CultureInfo.InvariantCulture, value);
            }
            return text.StartsWith("{", StringComparison.Ordinal) ? "{}" + text : text;
        }

        private static Type ResolveType(XNamespace ns, string name, XElement scope)
        {
            IEnumerable<Type> candidates;
            string uri = ns.NamespaceName;
            if (uri == WorkflowNamespace)
                candidates = workflowNamespaces.Select(n => typeof(Activity).Assembly.GetType(n + "." + name));
            else if (uri.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                string[] parts = uri.Substring("clr-namespace:".Length).Split(new[] { ';' }, 2);
                string clrNamespace = parts[0];
                string assemblyName = parts.Length > 1 ? parts[1].Substring(parts[1].IndexOf('=') + 1).Split(',')[0].Trim() : null;
                // Any assembly whose name starts with System.Workflow, System.WorkflowServices
                // included, resolves to this stub's own assembly. The real serializer loads the
                // assembly the markup names and looks the type up there.
                Assembly assembly = assemblyName == null || assemblyName.StartsWith("System.Workflow", StringComparison.Ordinal)
                    ? typeof(Activity).Assembly : LoadAssembly(assemblyName);
                candidates = new[] { assembly.GetType(clrNamespace + "." + name) };
            }
            else
                throw new XmlException(string.Format("XML namespace '{0}' of '{1}' maps to no types", uri, name));
            Type type = candidates.FirstOrDefault(t => t != null);
            // An unresolved type, like the other markup errors in this stub, raises XmlException.
            // The real serializer reports such errors as WorkflowMarkupSerializationException.
            if (type == null)
                throw new XmlException(string.Format("Type '{0}' not found in '{1}'", name, uri));
            return type;
        }

        private static Assembly LoadAssembly(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.Load(name);
        }

        private object ReadObject(XElement element)
        {
            Type type = ResolveType(element.Name.Namespace, element.Name.LocalName, element);
            object target = Activator.CreateInstance(type);
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (attribute.Name.Namespace == XamlNamespace)
                {
                    if (attribute.Name.LocalName == "Name")
                        SetMember(target, "Name", attribute.Value);
                    continue;
                }
                SetMember(target, attribute.Name.LocalName, ReadValue(attribute.Value, element));
            }
            foreach (XElement child in element.Elements())
            {
                string local = child.Name.LocalName;
                int dot = local.IndexOf('.');
                if (dot < 0)
                {
                    object item = ReadObject(child);
                    CompositeActivity composite = target as CompositeActivity;
                    if (composite == null || !(item is Activity))
                        throw new XmlException(string.Format("'{0}' cannot hold '{1}'", type.Name, local));
                    composite.Activities.Add((Activity)item);
                    continue;
                }
                Type owner = ResolveType(child.Name.Namespace, local.Substring(0, dot), child);
                string member = local.Substring(dot + 1);
                List<object> values = child.Elements().Select(ReadObject).ToList();
                if (!child.HasElements)
                    values.Add(ReadValue(child.Value, child));
                if (owner.IsInstanceOfType(target))
                    ReadPropertyElement(target, member, values);
                else
                {
                    DependencyProperty attached = DependencyProperty.FromName(member, owner);
                    if (attached == null || !(target is DependencyObject))
                        throw new XmlException(string.Format("'{0}' has no attached property '{1}'", owner.Name, member));
                    ((DependencyObject)target).SetValue(attached, values.SingleOrDefault());
                }
            }
            return target;
        }

        private void ReadPropertyElement(object target, string member, List<object> values)
        {
            PropertyInfo property = target.GetType().GetProperty(member);
            object current = property != null && property.CanRead ? property.GetValue(target, null) : null;
            if (current is IList && !(values.Count == 1 && values[0] is ActivityBind))
            {
                foreach (object value in values)
                    ((IList)current).Add(value);
            }
            else
                SetMember(target, member, values.Single());
        }

        /// <summary>Reads an attribute value: a markup extension or a string.</summary>
        private static object ReadValue(string text, XElement scope)
        {
            if (!text.StartsWith("{", StringComparison.Ordinal))
                return text;
            if (text.StartsWith("{}", StringComparison.Ordinal))
                return text.Substring(2);
            string body = text.Trim('{', '}').Trim();
            int space = body.IndexOf(' ');
            string name = space < 0 ? body : body.Substring(0, space);
            string[] args = space < 0 ? new string[0] : body.Substring(space + 1).Split(',').Select(a => a.Trim()).ToArray();
            switch (name)
            {
                case "x:Null":
                    return null;
                case "x:Type":
                    string[] qualified = args[0].Split(':');
                    XNamespace ns = qualified.Length > 1 ? scope.GetNamespaceOfPrefix(qualified[0]) : scope.GetDefaultNamespace();
                    return ResolveType(ns, qualified[qualified.Length - 1], scope);
                case "ActivityBind":
                    ActivityBind bind = new ActivityBind();
                    foreach (string arg in args)
                    {
                        int equals = arg.IndexOf('=');
                        if (equals < 0)
                            bind.Name = arg;
                        else if (arg.Substring(0, equals).Trim() == "Path")
                            bind.Path = arg.Substring(equals + 1).Trim();
                        else
                            bind.Name = arg.Substring(equals + 1).Trim();
                    }
                    return bind;
                default:
                    throw new XmlException(string.Format("Markup extension '{0}' is not known", name));
            }
        }

        private static void SetMember(object target, string name, object value)
        {
            ActivityBind bind = value as ActivityBind;
            if (bind != null)
            {
                DependencyProperty property = DependencyProperty.FromName(name, target.GetType());
                if (property == null || !(target is DependencyObject))
                    throw new XmlException(string.Format("'{0}' of '{1}' is no dependency property and cannot bind", name, target.GetType().Name));
                ((DependencyObject)target).SetBinding(property, bind);
                return;
            }
            PropertyInfo info = target.GetType().GetProperty(name);
            if (info == null || !info.CanWrite)
                throw new XmlException(string.Format("'{0}' has no settable property '{1}'", target.GetType().Name, name));
            if (value is string && info.PropertyType != typeof(string) && info.PropertyType != typeof(object))
                value = TypeDescriptor.GetConverter(info.PropertyType).ConvertFromString(null, CultureInfo.InvariantCulture, (string)value);
            info.SetValue(target, value, null);
        }
    }
}
