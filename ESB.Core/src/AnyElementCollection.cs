/*
 * Gives configuration collections of element type T an add/remove/clear map with typed access by
 * index or key; subclasses supply only GetElementKey. Elements read from configuration are created
 * through T's public parameterless constructor.
 */
using System;
using System.Configuration;
using System.Drawing.Design;

namespace ESB
{
    public abstract class AnyElementCollection<T> : ConfigurationElementCollection where T : class
    {
        /// <summary>
        /// Type of the Collection is map, add, remove, clear
        /// </summary>
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
        }

        public T this[int index]
        {
            get
            {
                return BaseGet(index) as T;
            }
            set
            {
                // Setting an index removes any element already there and inserts the new one at
                // the same position.
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value as ConfigurationElement);
            }
        }

        public void Add(T element)
        {
            BaseAdd(element as ConfigurationElement);
        }

        public void Clear()
        {
            BaseClear();
        }

        protected override ConfigurationElement CreateNewElement()
        {
            // If T is not a ConfigurationElement, the as cast yields null.
            return Activator.CreateInstance<T>() as ConfigurationElement;
        }
            

        public T Get(string key)
        {
            return BaseGet(key) as T;
        }

        public virtual void Remove(T element)
        {
            // Assumes the subclass returns a string key; for any other key type the cast throws.
            string name = (string)GetElementKey(element as ConfigurationElement);
            BaseRemove(name);
        }

        public virtual void Remove(string name)
        {
            BaseRemove(name);
        }

        public virtual void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }
    }
}
