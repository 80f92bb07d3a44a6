/*
 * Stands in for the mapping attributes of LINQ to SQL (System.Data.Linq.Mapping): the attributes that the
 * project's entity classes and data contexts carry, and the mapping source they hand to DataContext.
 * DataContext reads the attributes through reflection (see MetaTable in Store.cs).
 */
namespace System.Data.Linq.Mapping
{
    public enum UpdateCheck
    {
        Always,
        Never,
        WhenChanged
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DatabaseAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ColumnAttribute : Attribute
    {
        public ColumnAttribute()
        {
            CanBeNull = true;
        }

        public string Name { get; set; }
        public string Storage { get; set; }
        public string DbType { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool CanBeNull { get; set; }
        public UpdateCheck UpdateCheck { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AssociationAttribute : Attribute
    {
        public string Name { get; set; }
        public string Storage { get; set; }
        public string ThisKey { get; set; }
        public string OtherKey { get; set; }
        public bool IsForeignKey { get; set; }
    }

    public abstract class MappingSource
    {
    }

    public sealed class AttributeMappingSource : MappingSource
    {
    }
}
