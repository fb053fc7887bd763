/*
 * Exercises the encrypted SQLite store through LazyDatabaseProxy: saves, reads, deletes,
 * transactions, and how the database password is created and kept. All tests in the class share
 * one database file under the temporary HOME, so each test first clears the tables it counts. The
 * last test also moves HOME for a moment to fake a phone whose secure storage cannot be written.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using Thread.Mobile.Core;
using Thread.Mobile.Core.Database;
using Thread.Mobile.Core.Models;
using Thread.Mobile.Core.Utilities;
using Xamarin.Essentials;
using Xunit;

namespace Thread.Tests.Library
{
    public class DatabaseProxyTests
    {
        [Fact]
        public async Task Proxy_saves_reads_and_deletes()
        {
            // Instance is awaited, so the proxy is created on first use and reused after that.
            var db = await LazyDatabaseProxy.Instance;
            await db.DeleteAllAsync<KeyValueCacheModel>();
            var a = new KeyValueCacheModel { Id = "a", Value = "1" };
            var b = new KeyValueCacheModel { Id = "b", Value = "2" };
            var c = new KeyValueCacheModel { Id = "c", Value = "3" };
            await db.SaveAsync(a);
            await db.SaveAsync(new[] { b, c });
            c.Value = "33";
            // Saving c a second time updates its row, because after a and b are deleted only a
            // single c remains.
            await db.SaveAsync(c);

            Assert.Equal("1", (await db.GetAsync<KeyValueCacheModel>(a.DbId)).Value);
            Assert.Equal(new[] { "b", "c" }, (await db.WhereAsync<KeyValueCacheModel>(x => x.Id != "a")).Select(x => x.Id).OrderBy(x => x));
            Assert.Equal("33", (await db.FirstOrDefaultAsync<KeyValueCacheModel>(x => x.Id == "c")).Value);
            // A predicate with no match gives null, not an exception.
            Assert.Null(await db.FirstOrDefaultAsync<KeyValueCacheModel>(x => x.Id == "z"));

            await db.DeleteAsync(a);
            await db.DeleteWhereAsync<KeyValueCacheModel>(x => x.Id == "b");
            Assert.Equal(new[] { "c" }, (await db.GetAllAsync<KeyValueCacheModel>()).Select(x => x.Id));
            await db.DeleteAsync(new[] { c });
            Assert.Empty(await db.GetAllAsync<KeyValueCacheModel>());

            // Rows that were deleted can be saved again, and DeleteAllAsync then removes both.
            await db.SaveAsync(new[] { a, b });
            await db.DeleteAllAsync<KeyValueCacheModel>();
            Assert.Empty(await db.GetAllAsync<KeyValueCacheModel>());
        }

        [Fact]
        public async Task Transaction_commits_or_rolls_back_as_a_whole()
        {
            var db = await LazyDatabaseProxy.Instance;
            // Clearing users first makes the counts below exact.
            await db.DeleteAllAsync<UserModel>();

            // The exception thrown inside the transaction reaches the caller as the same type, and
            // the row saved before it is rolled back.
            await Assert.ThrowsAsync<InvalidOperationException>(() => db.RunInTransactionAsync(() =>
            {
                db.Save(new UserModel { Id = "lost" });
                throw new InvalidOperationException();
            }));
            Assert.Empty(await db.GetAllAsync<UserModel>());

            await db.RunInTransactionAsync(() =>
            {
                db.Save(new UserModel { Id = "kept" });
                db.Save(new[] { new UserModel { Id = "kept too" } });
            });
            // Both the single save and the list save commit together.
            Assert.Equal(2, (await db.GetAllAsync<UserModel>()).Count());
        }

        [Fact]
        public async Task Password_is_made_once_kept_in_secure_storage_and_encrypts_the_file()
        {
            var db = await LazyDatabaseProxy.Instance;
            await db.SaveAsync(new KeyValueCacheModel { Id = "secret", Value = "PLAIN-MARKER" });

            var stored = await SecureStorage.GetAsync(Constants.DB_PASSWORD_KEY);
            Assert.NotNull(stored);
            // A second request returns the stored password rather than a new one.
            Assert.Equal(stored, DatabaseUtility.GetDatabasePassword());

            var path = Constants.DatabasePath;
            var content = File.ReadAllText(path);
            // A plain SQLite file starts with this header text, so neither the header nor the row
            // value may appear in the raw bytes.
            Assert.DoesNotContain("SQLite format 3", content);
            Assert.DoesNotContain("PLAIN-MARKER", content);

            using (var right = new SQLiteConnection(new SQLiteConnectionString(path, SQLiteOpenFlags.ReadOnly, true, stored)))
            {
                Assert.Equal("PLAIN-MARKER", right.Table<KeyValueCacheModel>().First(x => x.Id == "secret").Value);
            }
            using var wrong = new SQLiteConnection(new SQLiteConnectionString(path, SQLiteOpenFlags.ReadOnly, true, "wrong"));
            // Opening with a wrong key succeeds, and the failure comes at the first query.
            Assert.Throws<SQLiteException>(() => wrong.Table<KeyValueCacheModel>().Count());

            // On a phone whose secure storage cannot be written, a new password is not handed out to be lost.
            var home = Environment.GetEnvironmentVariable("HOME");
            var phone = Path.Combine(home, "phone-with-broken-storage");
            // A folder in place of the secure storage file makes writing to it fail.
            Directory.CreateDirectory(Path.Combine(phone, ".android-device", "secure-storage.json"));
            Environment.SetEnvironmentVariable("HOME", phone);
            try
            {
                Assert.Throws<UnauthorizedAccessException>(() => DatabaseUtility.GetDatabasePassword());
            }
            finally
            {
                // HOME is restored because every other test keeps its data under it.
                Environment.SetEnvironmentVariable("HOME", home);
            }
        }
    }
}
