/*
 * Storage contract for DatabaseEntity subclasses that have parameterless constructors: save, get,
 * predicate queries, deletes and transactions, mostly as Task-returning calls. LazyDatabaseProxy
 * implements it with a lock and thread-pool wrappers.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Thread.Mobile.Core.Database;

namespace Thread.Mobile.Core.Interfaces
{
    public interface IDatabaseProxy
    {
        void Save<T>(T item) where T : DatabaseEntity, new();
        void Save<T>(IEnumerable<T> items) where T : DatabaseEntity, new();
        Task SaveAsync<T>(T item) where T : DatabaseEntity, new();
        Task SaveAsync<T>(IEnumerable<T> items) where T : DatabaseEntity, new();
        T Get<T>(object id) where T : DatabaseEntity, new();
        Task<T> GetAsync<T>(object id) where T : DatabaseEntity, new();
        IEnumerable<T> GetAll<T>() where T : DatabaseEntity, new();
        Task<IEnumerable<T>> GetAllAsync<T>() where T : DatabaseEntity, new();
        T FirstOrDefault<T>(Expression<Func<T, bool>> pred) where T : DatabaseEntity, new();
        Task<T> FirstOrDefaultAsync<T>(Expression<Func<T, bool>> pred) where T : DatabaseEntity, new();
        Task<IEnumerable<T>> WhereAsync<T>(Expression<Func<T, bool>> pred) where T : DatabaseEntity, new();
        Task DeleteAsync<T>(T item) where T : DatabaseEntity, new();
        Task DeleteAsync<T>(IEnumerable<T> items) where T : DatabaseEntity, new();
        Task DeleteAllAsync<T>();
        Task DeleteWhereAsync<T>(Expression<Func<T, bool>> pred) where T : DatabaseEntity, new();
        /// <summary>
        /// The action is synchronous, and the whole action runs in one transaction.
        /// </summary>
        Task RunInTransactionAsync(Action action);
    }
}
