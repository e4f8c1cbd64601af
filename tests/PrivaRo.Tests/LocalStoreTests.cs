/*
 * Checks the local SQLite store behind UnitOfWork: rows are added, read back, updated and cleared
 * per table, and baby profiles are saved with their relationships. Each test builds its schema in
 * a new database file with DatabaseContext and then opens that file through UnitOfWork. Dispose
 * removes the file once the test ends. The first test also checks that clearing a given list of
 * rows leaves any row added after that list was read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BRIRALIAMobileDataAccess;
using PrivaRo.Models;
using Xunit;

namespace PrivaRo.Tests
{
    public class LocalStoreTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// database file under the temp folder.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "privaro-" + Guid.NewGuid().ToString("N") + ".db3");
        private readonly UnitOfWork unitOfWork;

        public LocalStoreTests()
        {
            // The tables must exist before UnitOfWork works against the file, so the schema is
            // initialised first.
            new DatabaseContext(path).InitializeDatabase();
            unitOfWork = new UnitOfWork(path);
        }

        public void Dispose()
        {
            // Pooled SQLite connections can keep the file open, so the pools are cleared before
            // the file is deleted.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            File.Delete(path);
        }

        [Fact]
        public async Task EventIsAddedReadUpdatedAndCleared()
        {
            var start = new DateTime(2026, 12, 1, 8, 0, 0);
            var sleep = new SleepTime { Start = start, End = start.AddHours(1), UserId = "u1", BabyProfileId = "b1" };

            Assert.True(await unitOfWork.SleepRepository.AddAsync(sleep));
            // Single also proves there is exactly one row, and the non-empty Id shows the store
            // assigns one when the model brings none.
            var stored = (await unitOfWork.SleepRepository.GetAllAsync("")).Single();
            Assert.False(string.IsNullOrEmpty(stored.Id));
            Assert.Equal(start.AddHours(1), stored.End);

            stored.End = start.AddHours(2);
            Assert.True(await unitOfWork.SleepRepository.UpdateAsync(stored));
            Assert.Equal(start.AddHours(2), (await unitOfWork.SleepRepository.GetAllAsync()).Single().End);
            // Sleep rows live in their own table, so the tummy table is still empty.
            Assert.Empty(await unitOfWork.TummyRepository.GetAllAsync());

            // Clearing the rows a sync uploaded keeps a row saved after they were read.
            var uploaded = await unitOfWork.SleepRepository.GetAllAsync("");
            // This row comes after uploaded was read, so ClearTable(uploaded) must leave it. Only
            // the u2 row can remain.
            Assert.True(await unitOfWork.SleepRepository.AddAsync(new SleepTime { Start = start, End = start, UserId = "u2", BabyProfileId = "b1" }));
            await unitOfWork.SleepRepository.ClearTable(uploaded);
            Assert.Equal("u2", (await unitOfWork.SleepRepository.GetAllAsync()).Single().UserId);

            // With no argument the whole table is emptied.
            await unitOfWork.SleepRepository.ClearTable();
            Assert.Empty(await unitOfWork.SleepRepository.GetAllAsync());
        }

        [Fact]
        public async Task BabyProfileIsStoredWithItsRelationshipOnly()
        {
            var type = new RelationshipType { Id = "t1", RelationshipName = "Mother", IsAdmin = true };
            var user = new User { Id = "u1", UserName = "Ana" };
            // The type and the user are stored first, and the relationship added with the baby
            // refers to them by id.
            Assert.True(await unitOfWork.RelationshipTypeRepository.AddAsync(type));
            Assert.True(await unitOfWork.UserRepository.AddAsync(user));
            var baby = new BabyProfile
            {
                Id = "b1",
                BabyName = "Leo",
                Relationships = new List<Relationship>
                {
                    new Relationship { Id = "r1", UserId = "u1", User = user, RelationshipTypeId = "t1", RelationshipType = type, BabyProfileId = "b1" }
                }
            };

            Assert.True(await unitOfWork.BabyProfileRepository.AddAsync(baby));
            var stored = (await unitOfWork.BabyProfileRepository.GetAllAsync("Relationships")).Single();
            Assert.Equal("t1", stored.Relationships.Single().RelationshipTypeId);
            // Still one type row, so saving the baby did not insert the relationship's type again.
            Assert.Single(await unitOfWork.RelationshipTypeRepository.GetAllAsync());

            stored.BabyName = "Leon";
            // The update runs with Relationships set to null and must still succeed and change the
            // name.
            stored.Relationships = null;
            Assert.True(await unitOfWork.BabyProfileRepository.UpdateAsync(stored));
            Assert.Equal("Leon", (await unitOfWork.BabyProfileRepository.GetAllAsync()).Single().BabyName);

            await unitOfWork.BabyProfileRepository.ClearTable();
            // Reading with Relationships after the clear gives no profiles.
            Assert.Empty(await unitOfWork.BabyProfileRepository.GetAllAsync("Relationships"));
        }
    }
}
