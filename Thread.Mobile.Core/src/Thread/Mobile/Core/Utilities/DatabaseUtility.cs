/*
 * Supplies the SQLite password and the list of entity types that LazyDatabaseProxy uses when
 * opening the database.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Thread.Mobile.Core.Database;
using Xamarin.Essentials;

namespace Thread.Mobile.Core.Utilities
{
    public static class DatabaseUtility
    {
        public static string GetDatabasePassword()
        {
            // Blocks on the async SecureStorage call inside Task.Run, so its continuation does not
            // need the caller's synchronization context.
            var password = Task.Run(async () => await SecureStorage.GetAsync(Constants.DB_PASSWORD_KEY))
                .GetAwaiter().GetResult();

            // On first run a new GUID string becomes the password and is stored. Later runs must
            // read back the same value to open the existing file.
            if (password == null)
            {
                password = Guid.NewGuid().ToString();
                Task.Run(() => SecureStorage.SetAsync(Constants.DB_PASSWORD_KEY, password)).GetAwaiter().GetResult();
            }

            return password;
        }

        public static IEnumerable<Type> GetDatabaseTypes()
        {
            return typeof(DatabaseEntity).GetAllDerivedTypes();
        }
    }
}
