/*
 * Supplies the toolbox entry for XPathIfElse. Dropping it onto the workflow designer creates a
 * ready-made activity that already holds two empty branches. The class is serializable, so the
 * toolbox can persist it. The private constructor restores it through the base class's
 * Deserialize. CreateComponentsCore returns only the parent activity, and the two branches reach
 * the designer as its children.
 */
namespace MediatorActivityLibrary
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Runtime.Serialization;
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Design;

    /// <summary>
    /// Toolbox item for the <see cref="XPathIfElse" /> activity.
    /// </summary>
    [Serializable]
    internal sealed class XpathIfElseToolboxItem : ActivityToolboxItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XpathIfElseToolboxItem"/> class.
        /// </summary>
        /// <param name="type">Inherited type of the toolbox item.</param>
        public XpathIfElseToolboxItem(Type type)
            : base(type)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="XpathIfElseToolboxItem"/> class.
        /// </summary>
        /// <param name="info">Serialization information.</param>
        /// <param name="context">Serialization context.</param>
        private XpathIfElseToolboxItem(SerializationInfo info, StreamingContext context)
        {
            // This constructor restores the item's state through the base Deserialize method
            // whenever the toolbox reloads a persisted entry.
            this.Deserialize(info, context);
        }

        /// <summary>
        /// Overridden to create the components for the toolbox item.
        /// </summary>
        /// <param name="designerHost">Designer host.</param>
        /// <returns>Array of the of components created.</returns>
        protected override IComponent[] CreateComponentsCore(IDesignerHost designerHost)
        {
            // The two new branches have no condition and no activities. Until a condition is set,
            // the first branch would always run and the second would never be reached.
            CompositeActivity xpathIfElse = new XPathIfElse();
            xpathIfElse.Activities.Add(new XPathIfElseBranch());
            xpathIfElse.Activities.Add(new XPathIfElseBranch());
            // Only the parent is returned, because the branches are already in its Activities
            // collection.
            return new IComponent[] { xpathIfElse };
        }
    }
}
