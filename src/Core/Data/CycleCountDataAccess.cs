/*
 * Reads and updates cycle count records in the local SQLite inventory database, using the static
 * connection and lock inherited from InventoryDataAccess. Each method that queries or writes does
 * so inside a lock on locker, so these calls are serialized with the other locked methods in
 * InventoryDataAccess. GetCycleCounts turns stored rows into REST-model CycleCount objects through
 * ConvertOfflineCycleCountToRest. The location lookups return a set of location ids, a
 * last-completed date or an active flag. The history lookups fall back to DateTime.MinValue or
 * false when no row matches or the query throws.
 */
using Core.Rest;

namespace Core.Data
{
    public class CycleCountDataAccess : InventoryDataAccess
    {
        public static List<CycleCount> GetCycleCounts()
        {
            List<CycleCount> conv = new List<CycleCount>();

            lock (locker)
            {
                // Reads every cycle count row with no filter, and converts each one below while
                // the lock is still held.
                List<AlroRel.Models.CycleCount> cycleCounts = InventoryConn.Query<AlroRel.Models.CycleCount>("select * from cyclecount");

                foreach (AlroRel.Models.CycleCount item in cycleCounts)
                {
                    conv.Add(ConvertOfflineCycleCountToRest(item));
                }

                return conv;
            }
        }

        public static HashSet<int> GetCycleCountLocations(int ccid)
        {
            lock (locker)
            {
                // Only invlocid is selected, so the other model fields stay at their defaults. The
                // HashSet collapses repeated location rows into one id, and a count with no
                // locations gives an empty set.
                List<AlroRel.Models.CycleCountLocation>? ccl = InventoryConn.Query<AlroRel.Models.CycleCountLocation>("select invlocid from cyclecountlocation where ccid = ?", ccid);
                HashSet<int> loc = new HashSet<int>();
                foreach (AlroRel.Models.CycleCountLocation c in ccl)
                {
                    loc.Add(c.invlocid);
                }

                return loc;
            }
        }

        public static DateTime GetLastCompletedDateForLocation(int locid)
        {
            lock (locker)
            {
                try
                {
                    // The alias maps lastcompleted onto the model's completeddate property. When
                    // several history rows exist, only the first row returned is used.
                    AlroRel.Models.CycleCountLocation cc = InventoryConn.Query<AlroRel.Models.CycleCountLocation>("select lastcompleted as completeddate from cyclecountlocationhistory where invlocid = ?", locid).FirstOrDefault();
                    if (cc is not null)
                        return cc.completeddate;
                    // Callers get the same DateTime.MinValue whether the location has no history
                    // row or the query throws, so the two cases cannot be told apart.
                    return DateTime.MinValue;

                }
                catch (Exception e)
                {
                    return DateTime.MinValue;
                }
            }

        }
        public static bool? LocactionInActiveCycleCount(int locid)
        {
            lock (locker)
            {
                try
                {
                    // This reads the active flag from the history table, while
                    // CheckIfLocationIsInActiveCycleCount looks in cyclecountlocation instead.
                    AlroRel.Models.CycleCountLocation cc = InventoryConn.Query<AlroRel.Models.CycleCountLocation>("select active from cyclecountlocationhistory where invlocid = ?", locid).FirstOrDefault();
                    if (cc is not null)
                        return cc.active;
                    return false;

                }
                catch (Exception e)
                {
                    return false;
                }
            }

        }

        /// <summary>
        /// Returns true when any cyclecountlocation row references the location, whichever cycle
        /// count that row belongs to.
        /// </summary>
        public static bool CheckIfLocationIsInActiveCycleCount(int locid)
        {
            lock (locker)
            {
                List<AlroRel.Models.CycleCountLocation>? ccl = InventoryConn.Query<AlroRel.Models.CycleCountLocation>("select * from cyclecountlocation where invlocid = ?", locid);
                if (ccl != null && ccl.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public static AlroRel.Models.CycleCount GetCycleCountById(int ccid)
        {
            lock (locker)
            {
                // Get looks the row up by primary key and throws, rather than returning null, when
                // no row matches.
                return InventoryConn.Get<AlroRel.Models.CycleCount>(ccid);
            }
        }

        public static void UpdateCycleCount(AlroRel.Models.CycleCount cc)
        {
            lock (locker)
            {
                // Update overwrites the row matched by the model's primary key with the values of
                // all mapped columns.
                InventoryConn.Update(cc);
            }
        }

        /// <summary>
        /// Copies only the id, user, claimer and start date. Other fields of the REST object are
        /// not set here.
        /// </summary>
        public static CycleCount ConvertOfflineCycleCountToRest(AlroRel.Models.CycleCount cycleCount)
        {
            CycleCount item =
                 new CycleCount()
                 {
                     CycleCountId = cycleCount.ccid
                 };
            item.User = new UserMini() { UserId = cycleCount.userid };
            item.Claimer = new UserMini() { UserId = cycleCount.claimerid };
            item.DateStarted = cycleCount.datestarted;


            // Claimed comes from the claimer id alone. For example, claimerid 0 gives false and
            // claimerid 42 gives true.
            item.Claimed = item.Claimer.UserId > 0;
            return item;
        }

        /// <summary>
        /// Returns the raw database models without converting them, unlike GetCycleCounts.
        /// </summary>
        public static List<AlroRel.Models.CycleCount> GetCycleCountsForWarehouse(int whid)
        {
            lock (locker)
            {
                return InventoryConn.Query<AlroRel.Models.CycleCount>("select * from cyclecount where whid = ?", whid);
            }
        }
    }
}
