/*
 * Holds the current user and baby profile as shared static objects and answers access checks for
 * app features.
 */
using PrivaRo.Models;

namespace PrivaRo.Infrastructure
{
    public static class UserManager
    {

        /// <summary>
        /// Both objects start as new empty instances rather than null; ShareChart reads their
        /// names.
        /// </summary>
        public static User UserObject = new User();

        public static BabyProfile BabyProfileObject = new BabyProfile();

        public enum Functionalities
        {
            AddSleepTime,
            SleepTimeGraph,
            AddTummyTime,
            TummyTimeGraph,
            AddFeeding,
            FeedingGraph,
            AddBathing,
            BathingGraph,
            AddDiaper,
            DiaperGraph,
            SleepTimeShare,
            TummyShare,
            FeedingShare,
            BathingShare,
            DiaperShare
        }

        /// <summary>
        /// Returns true for every name and ignores the argument, so no feature listed in
        /// Functionalities is gated.
        /// </summary>
        public static bool HasFunctionalityAccess(string functionalityName)
        {
            return true;
        }
    }

}
