/*
 * Stands in for the LINQ to SQL DataContext (System.Data.Linq) over a folder instead of SQL Server.
 * The connection string's Data Source names the folder (|DataDirectory| in it is the AppDomain's DataDirectory, else the
 * program's folder) and Initial Catalog the database: its rows are kept
 * in <folder>/<Initial Catalog>.xml (layout in Store.cs). Rows are read into memory when a table is first
 * used and again when the file has changed since (objects already loaded are kept, as an identity cache).
 * SubmitChanges takes a lock file, re-reads the file as it is then, applies this context's inserts, changed
 * columns (found by comparing each row with its snapshot from loading) and deletes, and writes it back, so
 * several programs on one folder keep each other's changes. It takes no part in an ambient transaction.
 */
namespace System.Data.Linq
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Data.Linq.Mapping;
    using System.IO;
    using System.Reflection;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using System.Xml.Linq;

    public class DataContext : IDisposable
    {
        private sealed class Entry
        {
            public object Entity;
            public string Key;
            public Dictionary<string, string> Original;
        }

        private sealed class TableData
        {
            public MetaTable Meta;
            public IList Rows;
            public Dictionary<string, Entry> ByKey = new Dictionary<string, Entry>();
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            bool IEqualityComparer<object>.Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            int IEqualityComparer<object>.GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }

        private readonly FolderConnection connection;
        private readonly Dictionary<Type, TableData> tables = new Dictionary<Type, TableData>();
        private readonly Dictionary<Type, object> tableObjects = new Dictionary<Type, object>();
        private readonly Dictionary<object, Entry> entries = new Dictionary<object, Entry>(new ReferenceComparer());
        private readonly List<object> inserts = new List<object>();
        private readonly List<object> deletes = new List<object>();
        private XDocument document;
        private DateTime stamp;
        private long length;

        /// <summary>
        /// The mapping argument is ignored here. Tables and columns come from the entity types' own
        /// attributes through MetaTable, whereas the real DataContext builds its model from the
        /// MappingSource it is given.
        /// </summary>
        public DataContext(string fileOrServerOrConnection, MappingSource mapping)
        {
            DatabaseAttribute database = (DatabaseAttribute)Attribute.GetCustomAttribute(GetType(), typeof(DatabaseAttribute), true);
            connection = new FolderConnection(fileOrServerOrConnection, database != null && database.Name != null ? database.Name : GetType().Name);
        }

        /// <summary>
        /// Only the given connection's connection string is kept, and this stub builds its own
        /// FolderConnection from it. The real DataContext works through the connection object that
        /// was passed in.
        /// </summary>
        public DataContext(IDbConnection connection, MappingSource mapping) : this(connection.ConnectionString, mapping)
        {
        }

        /// <summary>
        /// Returns a FolderConnection rather than a provider connection. Its Open and Close only
        /// change State, its ServerVersion is fixed, and its BeginTransaction and CreateCommand
        /// throw NotSupportedException. Code that runs its own commands or transactions through
        /// this property fails here.
        /// </summary>
        public DbConnection Connection
        {
            get { return connection; }
        }

        private string FilePath
        {
            get { return Path.Combine(connection.DataSource, connection.Database + ".xml"); }
        }

        public Table<TEntity> GetTable<TEntity>() where TEntity : class
        {
            object table;
            if (!tableObjects.TryGetValue(typeof(TEntity), out table))
            {
                if (MetaTable.Get(typeof(TEntity)) == null)
                    throw new InvalidOperationException(string.Format("The type '{0}' is not mapped as a Table.", typeof(TEntity)));
                tableObjects[typeof(TEntity)] = table = new Table<TEntity>(this);
            }
            return (Table<TEntity>)table;
        }

        internal TEntity[] Rows<TEntity>()
        {
            return ((List<TEntity>)Data(typeof(TEntity)).Rows).ToArray();
        }

        internal void Insert(object entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (deletes.Remove(entity) || entries.ContainsKey(entity) || inserts.Contains(entity))
                return;
            inserts.Add(entity);
        }

        internal void Delete(object entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (inserts.Remove(entity) || deletes.Contains(entity))
                return;
            if (!entries.ContainsKey(entity))
                throw new InvalidOperationException("Cannot remove an entity that has not been attached.");
            deletes.Add(entity);
        }

        public void SubmitChanges()
        {
            List<object> added = new List<object>(inserts);
            Dictionary<Entry, Dictionary<string, string>> updated = new Dictionary<Entry, Dictionary<string, string>>();
            using (Lock())
            {
                XDocument fresh = Read();
                foreach (object entity in deletes)
                {
                    XElement row = FindRow(fresh, entries[entity]);
                    if (row != null)
                        row.Remove();
                }
                foreach (Entry entry in entries.Values.Where(e => !deletes.Contains(e.Entity)))
                {
                    MetaTable meta = MetaTable.Get(entry.Entity.GetType());
                    Dictionary<string, string> now = meta.Snapshot(entry.Entity);
                    List<MetaMember> changed = meta.Columns.Where(c => now[c.Column] != entry.Original[c.Column]).ToList();
                    if (changed.Count == 0)
                        continue;
                    if (meta.KeyOf(entry.Entity) != entry.Key)
                        throw new InvalidOperationException(string.Format("A member that defines the identity of a '{0}' cannot be changed.", meta.Type.Name));
                    XElement row = FindRow(fresh, entry);
                    // A row deleted by another program surfaces here as InvalidOperationException,
                    // where the real SubmitChanges reports a missing row as
                    // ChangeConflictException. Only the changed columns are written over the row
                    // as it now stands, so a column that another program changed since loading
                    // goes unchecked. The real optimistic concurrency check compares original
                    // column values by default.
                    if (row == null)
                        throw new InvalidOperationException(string.Format("Row not found: a '{0}' was deleted by someone else.", meta.Type.Name));
                    foreach (MetaMember column in changed)
                    {
                        XElement element = row.Element(column.Column);
                        if (element != null)
                            element.Remove();
                        row.Add(MetaTable.ToElement(column.Column, column.Get(entry.Entity)));
                    }
                    updated[entry] = now;
                }
                foreach (object entity in added)
                {
                    MetaTable meta = MetaTable.Get(entity.GetType());
                    XElement table = TableElement(fresh, meta, true);
                    string key = meta.KeyOf(entity);
                    if (table.Elements("Row").Any(r => meta.KeyOf(r) == key))
                        throw new InvalidOperationException(string.Format("Cannot insert a '{0}' with a key that is already in use.", meta.Type.Name));
                    table.Add(meta.ToRow(entity));
                }
                if (deletes.Count > 0 || updated.Count > 0 || added.Count > 0)
                    Write(fresh);
                document = fresh;
                Stamp(out stamp, out length);
            }
            foreach (object entity in deletes)
            {
                Entry entry = entries[entity];
                TableData data = Table(entity.GetType());
                data.ByKey.Remove(entry.Key);
                data.Rows.Remove(entity);
                entries.Remove(entity);
            }
            foreach (KeyValuePair<Entry, Dictionary<string, string>> pair in updated)
                pair.Key.Original = pair.Value;
            foreach (object entity in added)
                Track(Table(entity.GetType()), entity);
            inserts.Clear();
            deletes.Clear();
            foreach (TableData data in tables.Values)
                Merge(data);
        }

        /// <summary>
        /// Dispose does nothing in this stub, and the context stays usable afterwards. The real
        /// DataContext releases its provider, and later calls on it throw ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
        }

        #region Reading and tracking rows

        private TableData Data(Type type)
        {
            Sync();
            bool known = tables.ContainsKey(type);
            TableData data = Table(type);
            if (!known)
                Merge(data);
            return data;
        }

        private TableData Table(Type type)
        {
            TableData data;
            if (!tables.TryGetValue(type, out data))
                tables[type] = data = new TableData
                {
                    Meta = MetaTable.Get(type),
                    Rows = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type))
                };
            return data;
        }

        private void Sync()
        {
            DateTime time;
            long size;
            Stamp(out time, out size);
            if (document != null && time == stamp && size == length)
                return;
            document = Read();
            stamp = time;
            length = size;
            foreach (TableData data in tables.Values)
                Merge(data);
        }

        /// <summary>Adds the rows of the file that this context does not hold yet and drops those gone from it.</summary>
        private void Merge(TableData data)
        {
            HashSet<string> seen = new HashSet<string>();
            XElement table = TableElement(document, data.Meta, false);
            if (table != null)
                foreach (XElement row in table.Elements("Row"))
                {
                    string key = data.Meta.KeyOf(row);
                    if (seen.Add(key) && !data.ByKey.ContainsKey(key))
                        Track(data, data.Meta.FromRow(row));
                }
            foreach (Entry gone in data.ByKey.Values.Where(e => !seen.Contains(e.Key)).ToList())
            {
                data.ByKey.Remove(gone.Key);
                data.Rows.Remove(gone.Entity);
                entries.Remove(gone.Entity);
                deletes.Remove(gone.Entity);
            }
        }

        private void Track(TableData data, object entity)
        {
            Entry entry = new Entry { Entity = entity, Key = data.Meta.KeyOf(entity), Original = data.Meta.Snapshot(entity) };
            data.ByKey[entry.Key] = entry;
            data.Rows.Add(entity);
            entries[entity] = entry;
            foreach (MetaAssociation association in data.Meta.Associations)
            {
                MetaAssociation a = association;
                IAssociation value = Get(entity, a);
                if (value == null && a.Storage is FieldInfo && !((FieldInfo)a.Storage).FieldType.IsValueType)
                    value = (IAssociation)Activator.CreateInstance(((FieldInfo)a.Storage).FieldType);
                if (value != null)
                    Set(entity, a, value.WithLoader(() => Related(entity, a)));
            }
        }

        /// <summary>The rows of the other table whose OtherKey values equal the owner's ThisKey values.</summary>
        private IEnumerable Related(object owner, MetaAssociation association)
        {
            object[] values = association.ThisKey.Select(k => k.Get(owner)).ToArray();
            if (values.Any(v => v == null))
                return new object[0];
            TableData data = Data(association.OtherType);
            MetaMember[] otherKey = data.Meta.OtherKeyOf(association);
            return data.Rows.Cast<object>().Where(row => otherKey.Select((k, i) => Equals(k.Get(row), values[i])).All(b => b)).ToList();
        }

        private static IAssociation Get(object entity, MetaAssociation association)
        {
            FieldInfo field = association.Storage as FieldInfo;
            return (IAssociation)(field != null ? field.GetValue(entity) : ((PropertyInfo)association.Storage).GetValue(entity, null));
        }

        private static void Set(object entity, MetaAssociation association, object value)
        {
            FieldInfo field = association.Storage as FieldInfo;
            if (field != null)
                field.SetValue(entity, value);
            else
                ((PropertyInfo)association.Storage).SetValue(entity, value, null);
        }

        #endregion

        #region Submitting

        private static XElement FindRow(XDocument fresh, Entry entry)
        {
            MetaTable meta = MetaTable.Get(entry.Entity.GetType());
            XElement table = TableElement(fresh, meta, false);
            return table == null ? null : table.Elements("Row").FirstOrDefault(r => meta.KeyOf(r) == entry.Key);
        }

        #endregion

        #region The file

        private static XElement TableElement(XDocument document, MetaTable meta, bool create)
        {
            XElement table = document.Root.Elements("Table").FirstOrDefault(t => (string)t.Attribute("Name") == meta.Name);
            if (table == null && create)
                document.Root.Add(table = new XElement("Table", new XAttribute("Name", meta.Name)));
            return table;
        }

        private void Stamp(out DateTime time, out long size)
        {
            FileInfo file = new FileInfo(FilePath);
            time = file.Exists ? file.LastWriteTimeUtc : DateTime.MinValue;
            size = file.Exists ? file.Length : -1;
        }

        private XDocument Read()
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    if (!File.Exists(FilePath))
                        return new XDocument(new XElement("Database", new XAttribute("Name", connection.Database)));
                    return XDocument.Load(FilePath, LoadOptions.PreserveWhitespace);
                }
                catch (IOException)
                {
                    if (attempt == 50)
                        throw;
                    Thread.Sleep(20);
                }
            }
        }

        /// <summary>Writes to a new file beside the data file and puts it in its place, so readers never see half a file.</summary>
        private void Write(XDocument fresh)
        {
            Indent(fresh.Root, "");
            foreach (XElement table in fresh.Root.Elements())
            {
                Indent(table, "  ");
                foreach (XElement row in table.Elements())
                    Indent(row, "    ");
            }
            string temp = FilePath + "." + Guid.NewGuid().ToString("N") + ".tmp";
            XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), NewLineHandling = NewLineHandling.Entitize };
            using (XmlWriter writer = XmlWriter.Create(temp, settings))
                fresh.Save(writer);
            if (File.Exists(FilePath))
                File.Replace(temp, FilePath, null);
            else
                File.Move(temp, FilePath);
        }

        private static void Indent(XElement element, string indent)
        {
            foreach (XText text in element.Nodes().OfType<XText>().ToList())
                text.Remove();
            foreach (XElement child in element.Elements().ToList())
                child.AddBeforeSelf(new XText("\n" + indent + "  "));
            if (element.HasElements)
                element.Add(new XText("\n" + indent));
        }

        /// <summary>A lock file beside the data file; one left behind by a program that died is taken over after 30 seconds.</summary>
        private IDisposable Lock()
        {
            Directory.CreateDirectory(connection.DataSource);
            string path = FilePath + ".lock";
            while (true)
            {
                try
                {
                    return new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose);
                }
                catch (IOException)
                {
                    try
                    {
                        if (File.Exists(path) && DateTime.UtcNow - File.GetLastWriteTimeUtc(path) > TimeSpan.FromSeconds(30))
                            File.Delete(path);
                    }
                    catch (IOException)
                    {
                    }
                    Thread.Sleep(20);
                }
            }
        }

        #endregion
    }

    /// <summary>The connection a DataContext reports: Data Source (the folder) and Initial Catalog (the database).</summary>
    internal sealed class FolderConnection : DbConnection
    {
        private readonly string defaultDatabase;
        private string connectionString;
        private string dataSource;
        private string database;
        private ConnectionState state;

        public FolderConnection(string connectionString, string defaultDatabase)
        {
            this.defaultDatabase = defaultDatabase;
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get
            {
                return connectionString;
            }
            set
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = value };
                connectionString = value;
                string dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
                dataSource = (Value(builder, "Data Source", "Server", "Address") ?? ".")
                    .Replace("|DataDirectory|", string.IsNullOrEmpty(dataDirectory) ? AppDomain.CurrentDomain.BaseDirectory : dataDirectory);
                database = Value(builder, "Initial Catalog", "Database") ?? defaultDatabase;
            }
        }

        private static string Value(DbConnectionStringBuilder builder, params string[] keys)
        {
            object value;
            foreach (string key in keys)
                if (builder.TryGetValue(key, out value) && !string.IsNullOrEmpty(value as string))
                    return (string)value;
            return null;
        }

        public override string Database
        {
            get { return database; }
        }

        public override string DataSource
        {
            get { return dataSource; }
        }

        public override string ServerVersion
        {
            get { return "1.0"; }
        }

        public override ConnectionState State
        {
            get { return state; }
        }

        public override void ChangeDatabase(string databaseName)
        {
            database = databaseName;
        }

        public override void Open()
        {
            state = ConnectionState.Open;
        }

        public override void Close()
        {
            state = ConnectionState.Closed;
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotSupportedException("The folder store has no transactions.");
        }

        protected override DbCommand CreateDbCommand()
        {
            throw new NotSupportedException("The folder store runs no commands.");
        }
    }
}
