/*
 * Declares the async repository contract for entities deriving from XmlEntity<TId>, keyed by TId:
 * insert, update, upsert, delete, lookup, count and text search.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace WelnoTix.XmlDbFramework;

public interface IXmlDbRepository<T, TId> where T : XmlEntity<TId>
{
    Task<T> InsertAsync(T entity);
    Task<List<T>> InsertManyAsync(List<T> entities);
    Task<T> UpdateAsync(T entity);
    Task<List<T>> UpdateManyAsync(List<T> entities);
    Task<T> UpsertAsync(T entity);
    Task<bool> DeleteAsync(TId id);
    Task<bool> DeletePermanentAsync(TId id);
    Task<T?> FindByIdAsync(TId id);
    Task<List<T>> FindAllAsync(bool includeDeleted = false);
    /// <summary>
    /// Predicates arrive as expression trees rather than delegates, so an implementation can
    /// inspect them or compile them.
    /// </summary>
    Task<List<T>> FindAsync(Expression<Func<T, bool>> predicate);
    Task<T?> FindOneAsync(Expression<Func<T, bool>> predicate);
    Task<long> CountAsync(bool includeDeleted = false);
    Task<long> CountAsync(Expression<Func<T, bool>> predicate);
    Task<List<T>> FullTextSearchAsync(string searchText);
}
