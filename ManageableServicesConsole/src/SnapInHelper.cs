/*
 * Static helpers that find, create and remove scope tree nodes by display name. Service versions
 * sit three levels under the services node: a topic node, then a service node named after the
 * service, then a version node. SelectServiceVersionNode finds or builds that path.
 * HideServiceVersionNode removes a version and prunes the parents it leaves empty. The other
 * methods look up children by name and build a dotted breadcrumb from a node's ancestors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.ManagementConsole;
using ManageableServicesConsole.ApplicationModel;

namespace ManageableServicesConsole
{
    public class SnapInHelper
    {
        /// <summary>
        /// Stops at the first child whose display name matches exactly and casts it to T. It
        /// returns null when no child matches, and also when that first match is not a T.
        /// </summary>
        public static T GetChildNode<T>(ScopeNode parent, string name)
            where T : class
        {
            for (int nodeIndex = 0; nodeIndex < parent.Children.Count; nodeIndex++)
                if (parent.Children[nodeIndex].DisplayName == name)
                    return parent.Children[nodeIndex] as T;

            return null;
        }

        /// <summary>
        /// T is not used; this only checks whether any child has the name.
        /// </summary>
        public static bool IsChildNodeExist<T>(ScopeNode parent, string name)
            where T : class
        {
            for (int nodeIndex = 0; nodeIndex < parent.Children.Count; nodeIndex++)
                if (parent.Children[nodeIndex].DisplayName == name)
                    return true;

            return false;
        }


        /// <summary>
        /// If a child with the name exists but is not a T, this returns null and creates nothing. T
        /// needs a public parameterless constructor and must be a ScopeNode for the cast and add
        /// below to work.
        /// </summary>
        public static T GetOrCreateNode<T>(ScopeNode parent, string name)
            where T : class
        {
            for (int nodeIndex = 0; nodeIndex < parent.Children.Count; nodeIndex++)
                if (parent.Children[nodeIndex].DisplayName == name)
                    return parent.Children[nodeIndex] as T;

            // Create new node instance
            T node = Activator.CreateInstance<T>();

            // Set node display name
            (node as ScopeNode).DisplayName = name;

            // Add node to parent
            parent.Children.Add(node as ScopeNode);

            return node;
        }

        /// <summary>
        /// First searches the direct children of node and of each of its ancestors for a version
        /// node whose ServiceId equals serviceInfo.Id. The match is by id, not by name.
        /// </summary>
        public static ScopeNode SelectServiceVersionNode(ScopeNode node, ServiceInfo serviceInfo)
        {
            ScopeNode tempparent = node;
            while (tempparent != null)
            {
                for (int i = 0; i < tempparent.Children.Count; i++)
                {
                    ServiceVersionNode snode = tempparent.Children[i] as ServiceVersionNode;
                    if (snode != null && snode.ServiceId == serviceInfo.Id)
                        return snode;
                }
                tempparent = tempparent.Parent;
            }

            // No existing version node was found, so build the path. From a ServicesNode, topic
            // and service are created as needed; from a TopicNode, only the service. Any other
            // node is taken to be the service node itself. Example: Topic "Orders", Name "Billing"
            // from the services node gives Orders > Billing.
            if (node is ServicesNode)
            {
                TopicNode topicNode = GetOrCreateNode<TopicNode>(node as ServicesNode, serviceInfo.Topic);
                node = GetOrCreateNode<ServiceNode>(topicNode, serviceInfo.Name);
            }
            else 
                if (node is TopicNode)
            {
                node = GetOrCreateNode<ServiceNode>(node, serviceInfo.Name);
            }
            
            // The version is looked up by display name equal to serviceInfo.Version. Here node
            // must be a ServiceNode, or the cast yields null.
            ServiceVersionNode snodeTemp = GetChildNode<ServiceVersionNode>(node as ServiceNode, serviceInfo.Version);
            if (snodeTemp == null)
            {
                snodeTemp = new ServiceVersionNode(serviceInfo);

                node.Children.Add(snodeTemp);
            }

            return snodeTemp;
        }

        /// <summary>
        /// parent may be the services node itself or any node below it; the loop walks up to the
        /// nearest ServicesNode. If none is found, nothing is removed.
        /// </summary>
        public static void HideServiceVersionNode(ScopeNode parent, string topic, string name, string version)
        {

            ServicesNode servicesNode = parent as ServicesNode;
            if (servicesNode == null)
            {
                ScopeNode ancestor = parent;
                while (ancestor!=null)
                {
                    if (ancestor is ServicesNode)
                    {
                        servicesNode = ancestor as ServicesNode;
                        break;
                    }
                    ancestor = ancestor.Parent;
                }
            }

            if (servicesNode != null)
            {
                TopicNode topicNode = GetChildNode<TopicNode>(servicesNode, topic);
                if (topicNode != null)
                {
                    ServiceNode serviceChildNode = GetChildNode<ServiceNode>(topicNode, name);
                    if (serviceChildNode != null)
                    {
                        ServiceVersionNode serviceVersionChildNode = GetChildNode<ServiceVersionNode>(serviceChildNode, version);
                        if (serviceVersionChildNode != null)
                        {
                            // Pruning cascades upward. Removing the last version removes its
                            // service, and removing the last service removes its topic. Example:
                            // Orders > Billing > 1.0 as the only entry clears Orders entirely.
                            serviceChildNode.Children.Remove(serviceVersionChildNode);
                            if (serviceChildNode.Children.Count == 0)
                            {
                                topicNode.Children.Remove(serviceChildNode);
                                if (topicNode.Children.Count == 0)
                                {
                                    servicesNode.Children.Remove(topicNode);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// XomlWorkflowService maps to the child named "xoml" and every other authoring type to
        /// "config". The node is selected in the view only when both exist. The node, or null, is
        /// returned either way.
        /// </summary>
        public static ScopeNode SelectScopeNodeByAuthoring(View view, AuthoringType authoringType, ScopeNode parent)
        {
            ScopeNode node = null;
            
            if(authoringType == AuthoringType.XomlWorkflowService)
                node = GetChildNode<ScopeNode>(parent, "xoml");
            else
                node = GetChildNode<ScopeNode>(parent, "config");
            if (node != null && view != null)
            {
                view.SelectScopeNode(node);
            }


            return node;
        }

        /// <summary>
        /// Joins the display names of the node's ancestors with dots, from the top down. The node
        /// itself and the topmost root are left out, because the loop stops at the ancestor with no
        /// parent. Example: root &gt; A &gt; B &gt; node gives "A.B", while a direct child of the
        /// root gives an empty string.
        /// </summary>
        public static string GetDescriptionBarText(ScopeNode node)
        {
            if (node == null)
                return string.Empty;
            ScopeNode tempParent = node.Parent;
            List<string> descriptionBar = new List<string>();
            while (tempParent != null)
            {
                if (tempParent.Parent == null)
                {
                    break;
                }
                descriptionBar.Add(tempParent.DisplayName);
                tempParent = tempParent.Parent;
            }
            descriptionBar.Reverse();
            if (descriptionBar.Count == 0)
                return string.Empty;
            else
            {
                StringBuilder sb = new StringBuilder();
                foreach (var item in descriptionBar)
                {
                    sb.Append(item);
                    sb.Append(".");
                }
                // Removes the trailing separator; it also strips any dots that end the last name.
                return sb.ToString().TrimEnd(new char[] { '.' });
            }
        }
    }
}
