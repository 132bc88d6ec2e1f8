// Stands in for SQLiteNetExtensions' RelationshipAttribute (the SQLiteNetExtensions package).
// Like the original it derives from sqlite-net's Ignore, so sqlite-net keeps relationship properties out of the table.
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }

        internal bool IsCascadeRead => (CascadeOperations & CascadeOperation.CascadeRead) != 0;
    }
}
