// Part of the stand-in for the SQLiteNetExtensions package: finds relationship properties and their foreign keys.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    internal static class Relationships
    {
        public static IEnumerable<PropertyInfo> Of(Type type)
        {
            return type.GetRuntimeProperties().Where(p => p.GetCustomAttribute<RelationshipAttribute>(true) != null);
        }

        public static RelationshipAttribute Attribute(PropertyInfo property)
        {
            return property.GetCustomAttribute<RelationshipAttribute>(true);
        }

        // The type at the other end: the item type of a one-to-many list, else the property type.
        public static Type OtherType(PropertyInfo property)
        {
            return Attribute(property) is OneToManyAttribute ? property.PropertyType.GenericTypeArguments[0] : property.PropertyType;
        }

        // The property of 'owner' marked [ForeignKey(typeof(X))] with X matching 'target', or null.
        public static PropertyInfo ForeignKey(Type owner, Type target)
        {
            return owner.GetRuntimeProperties().FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType.IsAssignableFrom(target) == true);
        }

        public static object PrimaryKey(SQLiteConnection conn, object element)
        {
            return conn.GetMapping(element.GetType()).PK.GetValue(element);
        }
    }
}
