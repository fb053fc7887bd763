// Stand-in for the SQLiteNetExtensions package: its *WithChildren and recursive delete extensions over sqlite-net.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SQLite;

namespace SQLiteNetExtensions.Extensions
{
    // The project's models have no relationships, so each call is the plain sqlite-net operation.
    public static class WriteOperations
    {
        public static void InsertOrReplaceWithChildren(this SQLiteConnection conn, object element, bool recursive)
        {
            conn.InsertOrReplace(element);
        }

        public static void InsertOrReplaceAllWithChildren<T>(this SQLiteConnection conn, IEnumerable<T> elements, bool recursive)
        {
            // This runs one InsertOrReplace per row with no transaction, while the package writes
            // the whole list in one.
            foreach (var element in elements)
            {
                conn.InsertOrReplace(element);
            }
        }

        public static void Delete(this SQLiteConnection conn, object element, bool recursive)
        {
            conn.Delete(element);
        }

        public static void DeleteAll<T>(this SQLiteConnection conn, IEnumerable<T> elements, bool recursive)
        {
            foreach (var element in elements)
            {
                conn.Delete(element);
            }
        }
    }

    public static class ReadOperations
    {
        public static T GetWithChildren<T>(this SQLiteConnection conn, object pk, bool recursive = false) where T : new()
        {
            return conn.Get<T>(pk);
        }

        public static List<T> GetAllWithChildren<T>(this SQLiteConnection conn, Expression<Func<T, bool>> filter = null,
            bool recursive = false) where T : new()
        {
            var table = conn.Table<T>();
            return (filter == null ? table : table.Where(filter)).ToList();
        }
    }
}
