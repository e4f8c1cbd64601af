/*
 * Gives add, list, lookup, update and table-clearing operations for one entity type in the SQLite
 * database at a given path. Each operation opens its own DatabaseContext on that path and disposes
 * it before returning, so no tracked entities carry over from one call to the next. Most failures
 * become a false or null result, but ClearTable lets its exception reach the caller.
 */
using Microsoft.EntityFrameworkCore;
using PrivaRo.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace BRIRALIAMobileDataAccess
{
    public class GenericRepository<T> : IGenericRepository<T> where T : class
    {
        /// <summary>
        /// Only the path is kept; every method builds and disposes a context from it.
        /// </summary>
        private readonly string _databasePath;

        public GenericRepository(string dbpath)
        {
            _databasePath = dbpath;
        }

        public async Task<bool> AddAsync(T entity)
        {
            try
            {
                using (DatabaseContext context = new DatabaseContext(_databasePath))
                {
                    // Each call takes the set of its own context, which is disposed when the call
                    // ends.
                    var dbSet = context.Set<T>();
                    // The entity is tracked as Added, so key values set up in DatabaseContext,
                    // such as an Event id, are generated here before the insert.
                    await dbSet.AddAsync(entity);
                    await context.SaveChangesAsync();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// includeProperties is a comma-separated list of navigation names, and empty entries are
        /// dropped: "Relationships,," gives one Include, while "" gives none and returns just the
        /// rows.
        /// </summary>
        public async Task<IEnumerable<T>> GetAllAsync(string includeProperties = "")
        {
            try
            {
                using (DatabaseContext context = new DatabaseContext(_databasePath))
                {
                    var dbSet = context.Set<T>();
                    IQueryable<T> query = dbSet;
                    foreach (var includeProperty in includeProperties.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        query = query.Include(includeProperty);
                    }
                    return await query.ToListAsync();
                }
            }
            catch (Exception)
            {
                // A failure gives null rather than an empty list, so callers can tell an error
                // from an empty table.
                return null;
            }
        }

        /// <summary>
        /// Unlike the other methods, errors here are rethrown, so a failed clear reaches the
        /// caller.
        /// </summary>
        public async Task ClearTable(IEnumerable<T> list = null)
        {
            try
            {
                using (DatabaseContext context = new DatabaseContext(_databasePath))
                {
                    var dbSet = context.Set<T>();
                    // With a list, only its rows are removed, so rows added after it was read
                    // stay; without one, every row is loaded first and removed.
                    T[] existing = list?.ToArray() ?? await dbSet.ToArrayAsync();
                    dbSet.RemoveRange(existing);
                    await context.SaveChangesAsync();
                }
            }
            catch (Exception)
            {
                throw;
            }


        }
        /// <summary>
        /// With no filter this returns the table's first row; with no match, or on a failure, it
        /// returns null, and the two cases look the same.
        /// </summary>
        public async Task<T> GetByIdAsync(Expression<Func<T, bool>> filter = null)
        {
            try
            {
                using (DatabaseContext context = new DatabaseContext(_databasePath))
                {
                    var dbSet = context.Set<T>();
                    IQueryable<T> query = dbSet;

                    if (filter != null)
                    {
                        query = query.Where(filter);
                    }
                    return await query.FirstOrDefaultAsync();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public Task<bool> RemoveAsync(string id)
        {
            throw new NotImplementedException();
        }

        public async Task<bool> UpdateAsync(T entity)
        {
            try
            {
                using (DatabaseContext context = new DatabaseContext(_databasePath))
                {
                    // Marking the entity Modified writes all of its mapped columns without reading
                    // the stored row first, so the entity must carry the key of an existing row.
                    context.Entry(entity).State = EntityState.Modified;
                    await context.SaveChangesAsync();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Task<T> GetByIdAsync(string id)
        {
            throw new NotImplementedException();
        }
    }
}
