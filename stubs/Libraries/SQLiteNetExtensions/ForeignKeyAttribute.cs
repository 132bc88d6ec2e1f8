// Stands in for SQLiteNetExtensions' [ForeignKey(typeof(X))] (the SQLiteNetExtensions package).
// Like the original it is an sqlite-net index on the column.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; }
    }
}
