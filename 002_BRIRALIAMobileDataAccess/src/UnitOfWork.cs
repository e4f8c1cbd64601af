/*
 * Hands out one repository per entity type, all bound to the database path given to the
 * constructor. Each property creates its GenericRepository on first read and returns that same
 * instance afterwards. A repository holds only the path and opens a fresh context for each call,
 * so sharing one instance does not share tracked entities between operations. Nothing here groups
 * saves across repositories; every repository call saves on its own.
 */
using PrivaRo.Abstractions;
using PrivaRo.Models;

namespace BRIRALIAMobileDataAccess
{
    public class UnitOfWork : IUnitOfWork
    {
        /// <summary>
        /// Passed unchanged to every repository this class creates.
        /// </summary>
        private readonly string databasePath;

        /// <summary>
        /// These fields stay null until their property is first read; only the eleven types
        /// declared here get a repository.
        /// </summary>
        private IGenericRepository<SleepTime> sleepRepository;
        private IGenericRepository<TummyTime> tummyRepository;
        private IGenericRepository<BabyProfile> babyProfileRepository;
        private IGenericRepository<User> userRepository;
        private IGenericRepository<BathTime> bathRepository;
        private IGenericRepository<Diaper> diaperRepository;
        private IGenericRepository<Bottle> bottleRepository;
        private IGenericRepository<Nursing> nursingRepository;
        private IGenericRepository<Solid> solidRepository;

        private IGenericRepository<Tip> tipRepository;

        private IGenericRepository<RelationshipType> relationshipTypeRepository;

        /// <summary>
        /// No repository is built here, so a unit of work that is never used creates nothing and
        /// opens no database.
        /// </summary>
        public UnitOfWork(string path)
        {
            databasePath = path; 
        }

        public IGenericRepository<RelationshipType> RelationshipTypeRepository
        {
            get
            {
                // The first read stores the new repository, and later reads skip this branch and
                // return the stored one.
                if (this.relationshipTypeRepository == null)
                {
                    this.relationshipTypeRepository = new GenericRepository<RelationshipType>(databasePath);
                }
                return relationshipTypeRepository;
            }
        }
        public IGenericRepository<Tip> TipRepository
        {
            get
            {
                if (this.tipRepository == null)
                {
                    this.tipRepository = new GenericRepository<Tip>(databasePath);
                }
                return tipRepository;
            }
        }
        public IGenericRepository<SleepTime> SleepRepository
        {
            get
            {
                if (this.sleepRepository == null)
                {
                    this.sleepRepository = new GenericRepository<SleepTime>(databasePath);
                }
                return sleepRepository;
            }
        }

        public IGenericRepository<TummyTime> TummyRepository
        {
            get
            {
                if (this.tummyRepository == null)
                {
                    this.tummyRepository = new GenericRepository<TummyTime>(databasePath);
                }
                return tummyRepository;
            }
        }

        public IGenericRepository<BabyProfile> BabyProfileRepository
        {
            get
            {
                if (this.babyProfileRepository == null)
                {
                    this.babyProfileRepository = new GenericRepository<BabyProfile>(databasePath);
                }
                return babyProfileRepository;
            }
        }
        /// <summary>
        /// Like the others, this getter returns a repository bound to the same path, so data saved
        /// through any of them ends up in the same file.
        /// </summary>
        public IGenericRepository<User> UserRepository
        {
            get
            {
                if (this.userRepository == null)
                {
                    this.userRepository = new GenericRepository<User>(databasePath);
                }
                return userRepository;
            }
        }
        public IGenericRepository<BathTime> BathRepository
        {
            get
            {
                if (this.bathRepository == null)
                {
                    this.bathRepository = new GenericRepository<BathTime>(databasePath);
                }
                return bathRepository;
            }
        }
        public IGenericRepository<Diaper> DiaperRepository
        {
            get
            {
                if (this.diaperRepository == null)
                {
                    this.diaperRepository = new GenericRepository<Diaper>(databasePath);
                }
                return diaperRepository;
            }
        }

        public IGenericRepository<Bottle> BottleRepository
        {
            get
            {
                if (this.bottleRepository == null)
                {
                    this.bottleRepository = new GenericRepository<Bottle>(databasePath);
                }
                return bottleRepository;
            }
        }

        public IGenericRepository<Nursing> NursingRepository
        {
            get
            {
                if (this.nursingRepository == null)
                {
                    this.nursingRepository = new GenericRepository<Nursing>(databasePath);
                }
                return nursingRepository;
            }
        }

        /// <summary>
        /// Solids are reached only through this repository; nothing here links them to the other
        /// feeding types.
        /// </summary>
        public IGenericRepository<Solid> SolidRepository
        {
            get
            {
                if (this.solidRepository == null)
                {
                    this.solidRepository = new GenericRepository<Solid>(databasePath);
                }
                return solidRepository;
            }
        }
    }
}
