/*
 * Shared database settings: the secure-storage key for its password, the file name, open flags,
 * and a path in the user's documents folder.
 */
using System;
using System.IO;
using SQLite;

namespace Thread.Mobile.Core
{
    public class Constants
    {
        public const string DB_PASSWORD_KEY = "DB_PASSWORD_KEY";
        public const string DatabaseFilename = "thread.db3";
        public const SQLiteOpenFlags Flags = SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.SharedCache;

        public static string DatabasePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), DatabaseFilename);
    }
}
