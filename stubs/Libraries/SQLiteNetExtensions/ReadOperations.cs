// Stands in for SQLiteNetExtensions.Extensions.ReadOperations (the SQLiteNetExtensions package):
// loads the rows a [OneToMany] or [ManyToOne] property refers to through sqlite-net.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        public static void GetChildren<T>(this SQLiteConnection conn, T element, bool recursive = false)
        {
            foreach (var property in Relationships.Of(element.GetType()))
            {
                conn.GetChild(element, property, recursive);
            }
        }

        public static void GetChild<T>(this SQLiteConnection conn, T element, Expression<Func<T, object>> propertyExpression, bool recursive = false)
        {
            var body = propertyExpression.Body is UnaryExpression convert ? convert.Operand : propertyExpression.Body;
            conn.GetChild(element, (PropertyInfo)((MemberExpression)body).Member, recursive);
        }

        private static void GetChild(this SQLiteConnection conn, object element, PropertyInfo property, bool recursive)
        {
            var type = element.GetType();
            var otherType = Relationships.OtherType(property);
            var children = new List<object>();

            // Every relationship that is not [OneToMany] is read here as [ManyToOne], whereas
            // SQLiteNetExtensions handles [OneToOne] and [ManyToMany] in their own ways. The
            // children also always go in as a List<>, which an array-typed property, allowed by
            // the library, cannot take.
            if (Relationships.Attribute(property) is OneToManyAttribute)
            {
                var foreignKey = Relationships.ForeignKey(otherType, type);
                if (foreignKey == null)
                {
                    return;
                }
                var otherMapping = conn.GetMapping(otherType);
                var column = otherMapping.FindColumnWithPropertyName(foreignKey.Name).Name;
                children = conn.Query(otherMapping, $"select * from \"{otherMapping.TableName}\" where \"{column}\" = ?", Relationships.PrimaryKey(conn, element));
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(otherType));
                foreach (var child in children)
                {
                    list.Add(child);
                }
                property.SetValue(element, list);
            }
            else
            {
                var foreignKey = Relationships.ForeignKey(type, otherType);
                if (foreignKey == null)
                {
                    return;
                }
                var key = foreignKey.GetValue(element);
                var related = key == null ? null : conn.Find(key, conn.GetMapping(otherType));
                if (related != null)
                {
                    children.Add(related);
                }
                property.SetValue(element, related);
            }

            if (recursive && Relationships.Attribute(property).IsCascadeRead)
            {
                foreach (var child in children)
                {
                    conn.GetChildren(child, true);
                }
            }
        }
    }
}
