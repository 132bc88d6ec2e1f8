// Stands in for SQLiteNetExtensions' [ManyToOne] (the SQLiteNetExtensions package): the object a [ForeignKey]
// property of this type points to.
using System;

namespace SQLiteNetExtensions.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ManyToOneAttribute : RelationshipAttribute
    {
    }
}
