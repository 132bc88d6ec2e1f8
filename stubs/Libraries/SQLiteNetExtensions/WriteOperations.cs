// Stands in for SQLiteNetExtensions.Extensions.WriteOperations (the SQLiteNetExtensions package):
// saves an object through sqlite-net and keeps the foreign keys of its relationships in step.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace SQLiteNetExtensions.Extensions
{
    public static class WriteOperations
    {
        // Inserts the object and links its relationships as UpdateWithChildren does. The app only inserts with
        // recursive: false, so the related objects themselves are not inserted.
        public static void InsertWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
        {
            // The recursive argument is ignored here. In the package, recursive: true also inserts
            // the related objects whose relationship has CascadeInsert.
            conn.Insert(element);
            conn.UpdateWithChildren(element);
        }

        // Updates the object: a [ManyToOne] sets its foreign key from the related object, a [OneToMany] links
        // the listed children to it and unlinks the children no longer listed.
        public static void UpdateWithChildren(this SQLiteConnection conn, object element)
        {
            var type = element.GetType();
            var oneToMany = new List<System.Reflection.PropertyInfo>();

            foreach (var property in Relationships.Of(type))
            {
                if (Relationships.Attribute(property) is Attributes.OneToManyAttribute)
                {
                    oneToMany.Add(property);
                    continue;
                }
                var foreignKey = Relationships.ForeignKey(type, property.PropertyType);
                var related = property.GetValue(element);
                foreignKey?.SetValue(element, related == null ? null : Relationships.PrimaryKey(conn, related));
            }

            conn.Update(element);

            var key = Relationships.PrimaryKey(conn, element);
            foreach (var property in oneToMany)
            {
                var childType = Relationships.OtherType(property);
                var foreignKey = Relationships.ForeignKey(childType, type);
                if (foreignKey == null)
                {
                    continue;
                }
                var mapping = conn.GetMapping(childType);
                var column = mapping.FindColumnWithPropertyName(foreignKey.Name).Name;
                var childKeys = new List<object>();
                foreach (var child in (IEnumerable)property.GetValue(element) ?? new object[0])
                {
                    foreignKey.SetValue(child, key);
                    childKeys.Add(mapping.PK.GetValue(child));
                }

                var keys = string.Join(",", childKeys.Select(k => "?"));
                conn.Execute($"update \"{mapping.TableName}\" set \"{column}\" = NULL where \"{column}\" = ? and \"{mapping.PK.Name}\" not in ({keys})", new[] { key }.Concat(childKeys).ToArray());
                conn.Execute($"update \"{mapping.TableName}\" set \"{column}\" = ? where \"{mapping.PK.Name}\" in ({keys})", new[] { key }.Concat(childKeys).ToArray());
            }
        }
    }
}
