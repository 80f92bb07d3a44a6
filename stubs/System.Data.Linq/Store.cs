/*
 * Part of the LINQ to SQL stand-in (System.Data.Linq): how an attribute-mapped entity class maps to the rows
 * of the XML data file. A table is <Table Name="dbo.X"> under <Database>, a row is <Row> with one child
 * element per column that is not null: text for strings, numbers, Guid, bool and DateTime (round-trip form),
 * base64 for Binary, the element itself as content for XElement columns.
 */
namespace System.Data.Linq
{
    using System.Collections.Generic;
    using System.Data.Linq.Mapping;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Linq;

    internal sealed class MetaMember
    {
        public string Name;
        public string Column;
        public Type Type;
        public bool IsPrimaryKey;
        public MemberInfo Storage;

        public object Get(object entity)
        {
            FieldInfo field = Storage as FieldInfo;
            return field != null ? field.GetValue(entity) : ((PropertyInfo)Storage).GetValue(entity, null);
        }

        public void Set(object entity, object value)
        {
            FieldInfo field = Storage as FieldInfo;
            if (field != null)
                field.SetValue(entity, value);
            else
                ((PropertyInfo)Storage).SetValue(entity, value, null);
        }

        public string Format(object entity)
        {
            return MetaTable.Format(Get(entity));
        }
    }

    internal sealed class MetaAssociation
    {
        public MemberInfo Storage;
        public Type OtherType;
        public MetaMember[] ThisKey;
        public string[] OtherKey;
    }

    internal sealed class MetaTable
    {
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Dictionary<Type, MetaTable> cache = new Dictionary<Type, MetaTable>();

        public Type Type;
        public string Name;
        public List<MetaMember> Columns = new List<MetaMember>();
        public List<MetaAssociation> Associations = new List<MetaAssociation>();
        public MetaMember[] Keys;

        public static MetaTable Get(Type type)
        {
            lock (cache)
            {
                MetaTable meta;
                if (!cache.TryGetValue(type, out meta))
                    cache[type] = meta = Build(type);
                return meta;
            }
        }

        private static MetaTable Build(Type type)
        {
            TableAttribute table = (TableAttribute)Attribute.GetCustomAttribute(type, typeof(TableAttribute), true);
            if (table == null)
                return null;
            MetaTable meta = new MetaTable { Type = type, Name = table.Name ?? type.Name };
            List<KeyValuePair<MemberInfo, AssociationAttribute>> associations = new List<KeyValuePair<MemberInfo, AssociationAttribute>>();
            foreach (MemberInfo member in type.GetMembers(Instance))
            {
                if (!(member is PropertyInfo || member is FieldInfo))
                    continue;
                ColumnAttribute column = (ColumnAttribute)Attribute.GetCustomAttribute(member, typeof(ColumnAttribute), true);
                if (column != null)
                    meta.Columns.Add(new MetaMember
                    {
                        Name = member.Name,
                        Column = XmlConvert.EncodeLocalName((column.Name ?? member.Name).Trim('[', ']')),
                        Type = member is PropertyInfo ? ((PropertyInfo)member).PropertyType : ((FieldInfo)member).FieldType,
                        IsPrimaryKey = column.IsPrimaryKey,
                        Storage = StorageOf(type, member, column.Storage)
                    });
                AssociationAttribute association = (AssociationAttribute)Attribute.GetCustomAttribute(member, typeof(AssociationAttribute), true);
                if (association != null)
                    associations.Add(new KeyValuePair<MemberInfo, AssociationAttribute>(member, association));
            }
            // A class with no IsPrimaryKey column is keyed on all of its columns here. LINQ to SQL
            // instead refuses to insert, update or delete rows of an entity that has no primary
            // key.
            meta.Keys = meta.Columns.Where(c => c.IsPrimaryKey).ToArray();
            if (meta.Keys.Length == 0)
                meta.Keys = meta.Columns.ToArray();
            foreach (KeyValuePair<MemberInfo, AssociationAttribute> pair in associations)
            {
                MemberInfo storage = StorageOf(type, pair.Key, pair.Value.Storage);
                Type storageType = storage is FieldInfo ? ((FieldInfo)storage).FieldType : ((PropertyInfo)storage).PropertyType;
                meta.Associations.Add(new MetaAssociation
                {
                    Storage = storage,
                    OtherType = storageType.GetGenericArguments()[0],
                    ThisKey = pair.Value.ThisKey == null ? meta.Keys : Split(pair.Value.ThisKey).Select(meta.Member).ToArray(),
                    OtherKey = pair.Value.OtherKey == null ? null : Split(pair.Value.OtherKey)
                });
            }
            return meta;
        }

        private static string[] Split(string keys)
        {
            return keys.Split(',').Select(k => k.Trim()).ToArray();
        }

        private static MemberInfo StorageOf(Type type, MemberInfo member, string storage)
        {
            if (storage == null)
                return member;
            for (Type t = type; t != null; t = t.BaseType)
            {
                MemberInfo[] found = t.GetMember(storage, MemberTypes.Field | MemberTypes.Property, Instance | BindingFlags.DeclaredOnly);
                if (found.Length > 0)
                    return found[0];
            }
            throw new InvalidOperationException(string.Format("Storage member '{0}' not found on '{1}'.", storage, type));
        }

        public MetaMember Member(string name)
        {
            MetaMember member = Columns.FirstOrDefault(c => c.Name == name);
            if (member == null)
                throw new InvalidOperationException(string.Format("'{0}' is not a column of '{1}'.", name, Type));
            return member;
        }

        public MetaMember[] OtherKeyOf(MetaAssociation association)
        {
            return association.OtherKey == null ? Keys : association.OtherKey.Select(Member).ToArray();
        }

        public string KeyOf(object entity)
        {
            return string.Join("\u001f", Keys.Select(k => k.Format(entity)).ToArray());
        }

        public string KeyOf(XElement row)
        {
            return string.Join("\u001f", Keys.Select(k => Format(Parse(row.Element(k.Column), k.Type))).ToArray());
        }

        public Dictionary<string, string> Snapshot(object entity)
        {
            return Columns.ToDictionary(c => c.Column, c => c.Format(entity));
        }

        public XElement ToRow(object entity)
        {
            return new XElement("Row", Columns.Select(c => ToElement(c.Column, c.Get(entity))));
        }

        public object FromRow(XElement row)
        {
            object entity = Activator.CreateInstance(Type, true);
            foreach (MetaMember column in Columns)
            {
                XElement element = row.Element(column.Column);
                if (element != null)
                    column.Set(entity, Parse(element, column.Type));
            }
            return entity;
        }

        public static XElement ToElement(string name, object value)
        {
            if (value == null)
                return null;
            XElement xml = value as XElement;
            return xml != null ? new XElement(name, new XElement(xml)) : new XElement(name, Format(value));
        }

        public static string Format(object value)
        {
            if (value == null)
                return null;
            if (value is XElement)
                return ((XElement)value).ToString(SaveOptions.DisableFormatting);
            if (value is Binary)
                return Convert.ToBase64String(((Binary)value).ToArray());
            if (value is DateTime)
                return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
            if (value is bool)
                return (bool)value ? "true" : "false";
            if (value is Guid)
                return ((Guid)value).ToString("D");
            IFormattable formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        public static object Parse(XElement element, Type type)
        {
            if (element == null)
                return null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            string text = element.Value;
            if (type == typeof(string))
                return text;
            if (type == typeof(XElement))
            {
                XElement content = element.Elements().FirstOrDefault();
                return content == null ? null : new XElement(content);
            }
            if (type == typeof(Binary))
                return new Binary(Convert.FromBase64String(text.Trim()));
            text = text.Trim();
            if (type == typeof(Guid))
                return new Guid(text);
            if (type == typeof(DateTime))
                return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
            if (type == typeof(bool))
                return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
