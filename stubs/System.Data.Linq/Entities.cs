/*
 * Stands in for the LINQ to SQL entity helpers (System.Data.Linq): EntitySet<T> and EntityRef<T> for the
 * [Association] members (filled on first use from the keys by the DataContext that loaded the owner),
 * Binary for varbinary columns, ChangeAction and ForeignKeyReferenceAlreadyHasValueException.
 */
namespace System.Data.Linq
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    public enum ChangeAction
    {
        None,
        Delete,
        Insert,
        Update
    }

    public class ForeignKeyReferenceAlreadyHasValueException : InvalidOperationException
    {
        public ForeignKeyReferenceAlreadyHasValueException()
            : base("Operation is not valid due to the current state of the object.")
        {
        }
    }

    /// <summary>What DataContext needs of an association member whatever its entity type.</summary>
    internal interface IAssociation
    {
        object WithLoader(Func<IEnumerable> loader);
    }

    public sealed class EntitySet<TEntity> : IList<TEntity>, IAssociation where TEntity : class
    {
        private readonly Action<TEntity> onAdd;
        private readonly Action<TEntity> onRemove;
        private List<TEntity> items = new List<TEntity>();
        private Func<IEnumerable> loader;
        private bool hasValue;

        public EntitySet()
        {
        }

        public EntitySet(Action<TEntity> onAdd, Action<TEntity> onRemove)
        {
            this.onAdd = onAdd;
            this.onRemove = onRemove;
        }

        public int Count
        {
            get { Load(); return items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public TEntity this[int index]
        {
            get { Load(); return items[index]; }
            set { RemoveAt(index); Insert(index, value); }
        }

        public void Load()
        {
            if (loader == null)
                return;
            Func<IEnumerable> load = loader;
            loader = null;
            List<TEntity> added = items;
            items = load().Cast<TEntity>().ToList();
            foreach (TEntity entity in added)
                if (!items.Contains(entity))
                    items.Add(entity);
            hasValue = true;
        }

        public void Add(TEntity entity)
        {
            Insert(Count, entity);
        }

        public void Insert(int index, TEntity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            Load();
            if (items.Contains(entity))
                return;
            items.Insert(index, entity);
            if (onAdd != null)
                onAdd(entity);
        }

        public bool Remove(TEntity entity)
        {
            Load();
            if (!items.Remove(entity))
                return false;
            if (onRemove != null)
                onRemove(entity);
            return true;
        }

        public void RemoveAt(int index)
        {
            Remove(this[index]);
        }

        public void Clear()
        {
            foreach (TEntity entity in this.ToList())
                Remove(entity);
        }

        public void Assign(IEnumerable<TEntity> entitySource)
        {
            List<TEntity> source = entitySource == null ? new List<TEntity>() : entitySource.ToList();
            loader = null;
            Clear();
            foreach (TEntity entity in source)
                Add(entity);
            hasValue = true;
        }

        public bool Contains(TEntity entity)
        {
            Load();
            return items.Contains(entity);
        }

        public int IndexOf(TEntity entity)
        {
            Load();
            return items.IndexOf(entity);
        }

        public void CopyTo(TEntity[] array, int arrayIndex)
        {
            Load();
            items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            Load();
            return items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        object IAssociation.WithLoader(Func<IEnumerable> loader)
        {
            if (!hasValue)
                this.loader = loader;
            return this;
        }
    }

    public struct EntityRef<TEntity> : IAssociation where TEntity : class
    {
        private TEntity entity;
        private Func<IEnumerable> loader;
        private bool hasValue;

        /// <summary>
        /// This private constructor is the only one in the stub. Code that builds an EntityRef from
        /// an entity or from a source, as the public constructors of the real EntityRef allow, does
        /// not compile against it.
        /// </summary>
        private EntityRef(Func<IEnumerable> loader)
        {
            this.entity = null;
            this.loader = loader;
            this.hasValue = false;
        }

        public TEntity Entity
        {
            get
            {
                if (loader != null)
                {
                    Func<IEnumerable> load = loader;
                    loader = null;
                    entity = load().Cast<TEntity>().FirstOrDefault();
                    hasValue = true;
                }
                return entity;
            }
            set
            {
                entity = value;
                loader = null;
                hasValue = true;
            }
        }

        public bool HasLoadedOrAssignedValue
        {
            get { return hasValue; }
        }

        object IAssociation.WithLoader(Func<IEnumerable> loader)
        {
            return hasValue ? this : new EntityRef<TEntity>(loader);
        }
    }

    /// <summary>An immutable byte array with value equality (varbinary columns; kept as base64 in the file).</summary>
    [Serializable]
    public sealed class Binary : IEquatable<Binary>
    {
        private readonly byte[] bytes;

        public Binary(byte[] value)
        {
            bytes = value == null ? new byte[0] : (byte[])value.Clone();
        }

        public int Length
        {
            get { return bytes.Length; }
        }

        public byte[] ToArray()
        {
            return (byte[])bytes.Clone();
        }

        public static bool operator ==(Binary left, Binary right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(Binary left, Binary right)
        {
            return !(left == right);
        }

        public bool Equals(Binary other)
        {
            return !ReferenceEquals(other, null) && bytes.SequenceEqual(other.bytes);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Binary);
        }

        public override int GetHashCode()
        {
            int hash = bytes.Length;
            foreach (byte b in bytes)
                hash = hash * 31 + b;
            return hash;
        }

        public override string ToString()
        {
            return Convert.ToBase64String(bytes);
        }
    }
}
