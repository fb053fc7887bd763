/*
 * Gives the app one SQLite connection, opened on the first await of the static Instance, and wraps
 * it in typed save, read and delete calls that include related children. The constructor stores
 * the connection in a static field, and the Instance factory then uses that field to create tables
 * for the types DatabaseUtility reports. Each synchronous method runs under a lock, and each Async
 * method runs its synchronous twin on the thread pool, so callers can await without blocking the
 * calling thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Extensions;
using Thread.Mobile.Core.Interfaces;
using Thread.Mobile.Core.Utilities;

namespace Thread.Mobile.Core.Database
{
    public class LazyDatabaseProxy : IDatabaseProxy
    {
        private static SQLiteConnection SqlConnection;
        /// <summary>
        /// Monitor locks are reentrant, so an action passed to RunInTransaction can call the batch
        /// Save or Delete on the same thread without deadlocking.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Opens the file at Constants.DatabasePath, creating it if absent, with FullMutex
        /// serialization. The password is passed as the key, and true stores DateTime values as
        /// ticks.
        /// </summary>
        public LazyDatabaseProxy()
        {
            var filePath = Constants.DatabasePath;
            var password = DatabaseUtility.GetDatabasePassword();
            SqlConnection = new SQLiteConnection(new SQLiteConnectionString(filePath,
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.Create
                , true, password));
        }

        /// <summary>
        /// Runs on the first await only. AsyncLazy caches the resulting Task, so if it faults,
        /// every later await rethrows the same exception instead of retrying.
        /// </summary>
        public static readonly AsyncLazy<LazyDatabaseProxy> Instance = new AsyncLazy<LazyDatabaseProxy>(() =>
        {
            try
            {
                var instance = new LazyDatabaseProxy();
                // Must follow the constructor, because it uses the static connection the
                // constructor has just assigned.
                SqlConnection.CreateTables(CreateFlags.None, DatabaseUtility.GetDatabaseTypes().ToArray());
                return instance;
            }
            catch (SQLiteException)
            {
                // We could fail to open the database if there is corrupted data
                // or is unreadable for many reasons. In this case the best is to 
                // wipe it and start again.
                var filePath = Constants.DatabasePath;
                // Recovery applies only when the file exists; if there is no file, deleting cannot
                // help, so the exception is rethrown.
                if (System.IO.File.Exists(filePath))
                {
                    // Closes the failed connection so its file handle is released before deletion.
                    // The null-conditional covers a first constructor call that threw before
                    // assigning the field.
                    SqlConnection?.Dispose();
                    System.IO.File.Delete(filePath);
                    // The rebuilt file gets a fresh schema. An exception here is not caught and
                    // faults the Instance task.
                    var instance = new LazyDatabaseProxy();
                    SqlConnection.CreateTables(CreateFlags.None, DatabaseUtility.GetDatabaseTypes().ToArray());
                    return instance;
                }

                throw;
            }
        });

        public void Save<T>(T item) where T : DatabaseEntity, new()
        {
            lock (_lock)
            {
                // Inserts the item, or replaces the row with the same DbId, and recursively writes
                // its related children.
                SqlConnection.InsertOrReplaceWithChildren(item, true);
            }
        }

        public async Task SaveAsync<T>(T item) where T : DatabaseEntity, new()
        {
            // Every Async method follows this pattern: the synchronous call, lock included, runs
            // on a thread-pool thread.
            await Task.Run(() => Save(item));
        }

        public void Save<T>(IEnumerable<T> items) where T : DatabaseEntity, new()
        {
            lock (_lock)
            {
                // Joins a transaction already open, for example inside RunInTransaction on this
                // thread, instead of starting a nested one. Otherwise the whole batch commits or
                // rolls back as one.
                if (SqlConnection.IsInTransaction)
                {
                    SqlConnection.InsertOrReplaceAllWithChildren(items, true);
                }
                else
                {
                    SqlConnection.RunInTransaction(() => { SqlConnection.InsertOrReplaceAllWithChildren(items, true); });
                }
            }
        }

        public async Task SaveAsync<T>(IEnumerable<T> items) where T : DatabaseEntity, new()
        {
            await Task.Run(() => Save(items));
        }

        public T Get<T>(object id) where T : DatabaseEntity, new()
        {
            lock (_lock)
            {
                // id is matched against the primary key DbId, not the string Id, and children are
                // loaded with the row.
                return SqlConnection.GetWithChildren<T>(id);
            }
        }

        public async Task<T> GetAsync<T>(object id) where T : DatabaseEntity, new()
        {
            return await Task.Run(() => Get<T>(id));
        }

        public IEnumerable<T> GetAll<T>() where T : DatabaseEntity, new()
        {
            lock (_lock)
            {
                return SqlConnection.GetAllWithChildren<T>();
            }
        }

        public async Task<IEnumerable<T>> GetAllAsync<T>() where T : DatabaseEntity, new()
        {
            return await Task.Run(() => GetAllInternal<T>());
        }

        public T FirstOrDefault<T>(Expression<Func<T, bool>> pred) where T : DatabaseEntity, new()
        {
            lock (_lock)
            {
                // Loads every matching row with its children, recursively, then keeps the first;
                // returns null when nothing matches.
                return SqlConnection.GetAllWithChildren(pred, true).FirstOrDefault();
            }
        }

        public async Task<T> FirstOrDefaultAsync<T>(Expression<Func<T, bool>> pred) where T : DatabaseEntity, new()
        {
            return await Task.Run(() => FirstOrDefault(pred));
        }

        public IEnumerable<T> Where<T>(Expression<Func<T, bool>> pred) where T : DatabaseEntity, new()
        {
            lock (_lock)
            {
                return SqlConnection.GetAllWithChildren(pred, true);
            }
        }

        public async Task<IEnumerable<T>> WhereAsync<T>(Expression<Func<T, bool>> pred) where T : DatabaseEntity, new()
        {
            return await Task.Run(() => Where(pred));
        }

        public void Delete<T>(T item) where T : DatabaseEntity, new()
        {
            lock (_lock)
            {
                // true cascades the delete to related children.
                SqlConnection.Delete(item, true);
            }
        }

        public async Task DeleteAsync<T>(T item) where T : DatabaseEntity, new()
        {
            await Task.Run(() => Delete(item));
        }

        public void Delete<T>(IEnumerable<T> items) where T : DatabaseEntity, new()
        {
            lock (_lock)
            {
                // Follows the same transaction rule as the batch Save.
                if (SqlConnection.IsInTransaction)
                {
                    SqlConnection.DeleteAll(items, true);
                }
                else
                {
                    SqlConnection.RunInTransaction(() => { SqlConnection.DeleteAll(items, true); });
                }
            }
        }

        public async Task DeleteAsync<T>(IEnumerable<T> items) where T : DatabaseEntity, new()
        {
            await Task.Run(() => Delete(items));
        }

        public void DeleteAll<T>()
        {
            lock (_lock)
            {
                // Removes every row in T's table without touching children. Unlike the other
                // methods, T has no DatabaseEntity constraint here.
                SqlConnection.DeleteAll<T>();
            }
        }

        public async Task DeleteAllAsync<T>()
        {
            await Task.Run(DeleteAllInternal<T>);
        }

        public void DeleteWhere<T>(Expression<Func<T, bool>> pred) where T : DatabaseEntity, new()
        {
            lock (_lock)
            {
                // Issues a single DELETE for the matching rows. The predicate must translate to
                // SQL, and related children are not removed.
                SqlConnection.Table<T>().Delete(pred);
            }
        }

        public async Task DeleteWhereAsync<T>(Expression<Func<T, bool>> pred) where T : DatabaseEntity, new()
        {
            await Task.Run(() => DeleteWhere(pred));
        }

        public void RunInTransaction(Action action)
        {
            lock (_lock)
            {
                // The lock is held for the whole action. The transaction commits when the action
                // returns, and rolls back and rethrows if it throws.
                SqlConnection.RunInTransaction(action);
            }
        }

        public async Task RunInTransactionAsync(Action action)
        {
            await Task.Run(() => RunInTransaction(action));
        }

        private IEnumerable<T> GetAllInternal<T>() where T : DatabaseEntity, new()
        {
            return GetAll<T>();
        }

        private void DeleteAllInternal<T>()
        {
            DeleteAll<T>();
        }
    }
}
