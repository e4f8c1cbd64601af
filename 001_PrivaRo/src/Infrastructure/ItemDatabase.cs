/*
 * Stores BabyProfile rows in a local SQLite file through an async connection. It creates the table
 * during construction when the lookup does not find it, and exposes query, insert and delete calls
 * that return tasks.
 */
using PrivaRo.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrivaRo.Infrastructure
{
    public class ItemDatabase
    {

        readonly SQLiteAsyncConnection database;

        public ItemDatabase(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            // The existence check and the table creation both block the constructor until they
            // finish.
            if (!TableExists("BabyProfiles", database))
            {
                database.CreateTableAsync<BabyProfile>().Wait();
            }
        }

        /// <summary>
        /// Looks up tableName in sqlite_master while blocking on .Result: zero rows give false, one
        /// row gives true, and more than one throws. The BabyProfile mapping only shapes the
        /// returned rows, and the connection argument is used instead of the field.
        /// </summary>
        public bool TableExists(string tableName, SQLiteAsyncConnection connection)
        {
            var tableInfo = new TableMapping(typeof(BabyProfile));
            var matches = connection.QueryAsync(tableInfo, "SELECT * FROM sqlite_master WHERE type = 'table' AND name = ?",
                 new object[] { tableName });

            if (matches.Result.Count == 0)
            {
                return false;
            }
            else if (matches.Result.Count == 1)
            {
                return true;
            }
            else
            {
                throw new Exception("More than one table by the name of " + tableName + " exists in the database.");
            }
        }

        public Task<List<BabyProfile>> GetItemsAsync()
        {
            return database.Table<BabyProfile>().ToListAsync();
        }

        public Task<List<BabyProfile>> GetItemsNotDoneAsync()
        {
            return database.QueryAsync<BabyProfile>("SELECT * FROM [BabyProfile] WHERE [Done] = 0");
        }

        public Task<BabyProfile> GetItemAsync(string id)
        {
            // Completes with null when no row has that Id.
            return database.Table<BabyProfile>().Where(i => i.Id == id).FirstOrDefaultAsync();
        }

        public Task<int> SaveItemAsync(BabyProfile item)
        {
            // Always issues an insert, not an update, and the task yields the number of rows
            // added.
            return database.InsertAsync(item);
        }
        public Task<int> DeleteItemAsync(BabyProfile item)
        {
            return database.DeleteAsync(item);
        }
    }

}
