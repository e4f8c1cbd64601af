/*
 * Groups one generic repository per model type behind a single object, so a caller holding it can
 * reach every local table, from sleep and feeding events to users, tips and relationship types.
 */
using PrivaRo.Models;

namespace PrivaRo.Abstractions
{
    /// <summary>
    /// The local tables, one repository each.
    /// </summary>
    public interface IUnitOfWork
    {
        /// <summary>
        /// The properties are get-only, so the implementation decides how and when each repository
        /// is created.
        /// </summary>
        IGenericRepository<SleepTime> SleepRepository { get; }
        IGenericRepository<TummyTime> TummyRepository { get; }
        IGenericRepository<BabyProfile> BabyProfileRepository { get; }
        IGenericRepository<User> UserRepository { get; }
        IGenericRepository<BathTime> BathRepository { get; }
        IGenericRepository<Diaper> DiaperRepository { get; }
        IGenericRepository<Bottle> BottleRepository { get; }
        IGenericRepository<Nursing> NursingRepository { get; }
        IGenericRepository<Solid> SolidRepository { get; }
        IGenericRepository<Tip> TipRepository { get; }
        IGenericRepository<RelationshipType> RelationshipTypeRepository { get; }
    }
}
