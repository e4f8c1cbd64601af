/*
 * Pushes locally stored records to the backend in one static pass guarded by a one-slot semaphore.
 * At most one run proceeds at a time, and later callers block in WaitOne until it ends. The kinds
 * go in a fixed order: sleep, tummy, nursing, bottle, solid, bath, then diaper. Each kind is read
 * from its repository in App.unitOfWork, wrapped in its DTO, and posted only when it has records.
 * An exception at any step skips the remaining kinds and is swallowed, and the finally block frees
 * the slot.
 */
using System;
using System.Linq;
using System.Threading;
using PrivaRo.Abstractions;
using PrivaRo.Models;
using PrivaRo.Models.DTORanges;
using PrivaRo.Models.GraphsModels;

namespace PrivaRo.Infrastructure
{
    /// <summary>
    /// Uploads the offline records of each kind, one kind at a time, and removes the uploaded
    /// records from the local table after the backend returns a result.
    /// </summary>
    public class SyncManager
    {      
        /// <summary>
        /// A Semaphore, unlike a Mutex, has no owning thread. The release after the awaits may
        /// therefore run on a different thread from the wait.
        /// </summary>
        private static Semaphore _semaphore = new Semaphore(1, 1);

        /// <summary>
        /// This is async void, so the caller gets no signal of completion or error. WaitOne blocks
        /// the calling thread until any earlier run has released the slot.
        /// </summary>
        public static async void SyncronizeAll(ICloudService CloudService)
        {
            try
            {
                _semaphore.WaitOne();
                // Blocks on the read with .Result, so a failed read ends the whole run.
                var syncSleeps = App.unitOfWork.SleepRepository.GetAllAsync("").Result;
                var sleepDTO = new SleepDTO()
                {
                    Sleeps = syncSleeps
                };
                // An empty table sends no request and leaves nothing to clear.
                if (syncSleeps.Count() > 0)
                {
                    var result = await CloudService.InvokeApiAsync("/tables/SleepTimeRange", sleepDTO, System.Net.Http.HttpMethod.Post);
                    // The uploaded records are removed only when the upload returns a non-null
                    // result; records written since the read stay for the next sync.
                    if (result != null)
                    {
                        await App.unitOfWork.SleepRepository.ClearTable(syncSleeps);
                    }
                }

                var syncTummies = App.unitOfWork.TummyRepository.GetAllAsync("").Result;
                var tummyDTO = new TummyDTO()
                {
                    Tummies = syncTummies
                };
                if (syncTummies.Count() > 0)
                {
                    var result = await CloudService.InvokeApiAsync("/tables/tummytimerange", tummyDTO, System.Net.Http.HttpMethod.Post);
                    // The same rule as for sleep applies here and for every later kind: only a
                    // non-null result clears the uploaded records, and a null result keeps them
                    // for the next run.
                    if (result != null)
                    {
                        await App.unitOfWork.TummyRepository.ClearTable(syncTummies);
                    }
                }

                var syncNursing = App.unitOfWork.NursingRepository.GetAllAsync("").Result;
                var nursingDTO = new NursingDTO()
                {
                    Nursings = syncNursing
                };
                if (syncNursing.Count() > 0)
                {
                    var result = await CloudService.InvokeApiAsync("/tables/nursingrange", nursingDTO, System.Net.Http.HttpMethod.Post);
                    if (result != null)
                    {
                        await App.unitOfWork.NursingRepository.ClearTable(syncNursing);
                    }
                }
                
                var syncBottle = App.unitOfWork.BottleRepository.GetAllAsync("").Result;
                var bottleDTO = new BottleDTO()
                {
                    Bottles = syncBottle
                };
                if (syncBottle.Count() > 0)
                {
                    var result = await CloudService.InvokeApiAsync("/tables/bottlerange", bottleDTO, System.Net.Http.HttpMethod.Post);
                    if (result != null)
                    {
                        await App.unitOfWork.BottleRepository.ClearTable(syncBottle);
                    }
                }

                var syncSolid = App.unitOfWork.SolidRepository.GetAllAsync("").Result;
                var solidDTO = new SolidDTO()
                {
                    Solids = syncSolid
                };
                if (syncSolid.Count() > 0)
                {
                    var result = await CloudService.InvokeApiAsync("/tables/solidrange", solidDTO, System.Net.Http.HttpMethod.Post);
                    if (result != null)
                    {
                        await App.unitOfWork.SolidRepository.ClearTable(syncSolid);
                    }
                }

                var syncBath = App.unitOfWork.BathRepository.GetAllAsync("").Result;
                var bathDTO = new BathDTO()
                {
                    Baths = syncBath
                };
                if (syncBath.Count() > 0)
                {
                    var result = await CloudService.InvokeApiAsync("/tables/bathtimerange", bathDTO, System.Net.Http.HttpMethod.Post);
                    if (result != null)
                    {
                        await App.unitOfWork.BathRepository.ClearTable(syncBath);
                    }
                }

                var syncDiaper = App.unitOfWork.DiaperRepository.GetAllAsync("").Result;
                var diaperDTO = new DiaperDTO()
                {
                    Diapers = syncDiaper
                };
                if (syncDiaper.Count() > 0)
                {
                    var result = await CloudService.InvokeApiAsync("/tables/diaperrange", diaperDTO, System.Net.Http.HttpMethod.Post);
                    if (result != null)
                    {
                        await App.unitOfWork.DiaperRepository.ClearTable(syncDiaper);
                    }
                }
                return;
            }
            catch (Exception)
            {
                // Failures are dropped without being reported, and any records not yet cleared
                // stay local for the next run.
                return;
            }
            finally
            {
                // Runs on both success and failure, freeing the slot for the next call.
                _semaphore.Release();
            }

        }
    }
}
