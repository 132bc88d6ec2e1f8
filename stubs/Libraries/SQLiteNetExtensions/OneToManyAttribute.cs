// Stands in for SQLiteNetExtensions' [OneToMany] (the SQLiteNetExtensions package): a List<Child> whose
// children carry a [ForeignKey] to this type.
using System;

namespace SQLiteNetExtensions.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : RelationshipAttribute
    {
    }
}
