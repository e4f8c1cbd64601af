/*
 * Declares the asynchronous operations each local entity table offers, keyed by a string id, so
 * callers use any entity type through the same shape.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PrivaRo.Abstractions
{
    /// <summary>
    /// Local table of one entity type.
    /// </summary>
    public interface IGenericRepository<T> where T : class
    {
        Task<bool> AddAsync(T entity);

        Task<IEnumerable<T>> GetAllAsync(string includeProperties = "");

        Task ClearTable(IEnumerable<T> list = null);

        /// <summary>
        /// A lambda argument picks this overload; a string argument picks the id overload below.
        /// </summary>
        Task<T> GetByIdAsync(Expression<Func<T, bool>> filter = null);

        Task<T> GetByIdAsync(string id);

        Task<bool> RemoveAsync(string id);

        Task<bool> UpdateAsync(T entity);
    }
}
