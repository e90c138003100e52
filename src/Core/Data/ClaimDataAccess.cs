/*
 * Keeps a local table of offline claims, each tying a user to a customer order, transfer order,
 * cycle count or offline cycle count within the last-used company. The list methods return the
 * claims of one kind. SaveClaimOffline upserts: it finds the existing row for the given id, then
 * either reassigns its user or inserts a new row. Every method serializes on the shared locker.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Data
{
    public class ClaimDataAccess : BaseDataAccess
    {
        public ClaimDataAccess() : base()
        {
        }

        /// <summary>
        /// A row counts as a customer-order claim when its customerorderid is positive; SaveClaim
        /// stores 0 for the ids a claim does not use.
        /// </summary>
        public static List<OfflineClaims> GetOfflineCustomerOrderClaims()
        {
            lock (locker)
            {
                return BaseConn.Query<OfflineClaims>("select * from offlineclaims where companyid = ? and customerorderid > 0", App.Settings.lastcompanyid);
            }
        }

        public static List<OfflineClaims> GetOfflineTansferOrderClaims()
        {
            lock (locker)
            {
                return BaseConn.Query<OfflineClaims>("select * from offlineclaims where companyid = ? and transferorderid > 0", App.Settings.lastcompanyid);
            }
        }

        public static List<OfflineClaims> GetOfflineCycleCountClaims()
        {
            lock (locker)
            {
                // Matches either cycle count column, so claims on both kinds of cycle count come
                // back in one list.
                return BaseConn.Query<OfflineClaims>("select * from offlineclaims where companyid = ? and (cyclecountid > 0 or offlinecyclecountid > 0)", App.Settings.lastcompanyid);
            }
        }

        /// <summary>
        /// Only the first positive id is used, checked in the order customer order, transfer order,
        /// cycle count. If none is positive, the offline cycle count id is looked up even when it
        /// is 0. Any failure yields null, including First on an empty result.
        /// </summary>
        private static OfflineClaims? GetOfflineClaim(int coid = 0, int toid = 0, int ccid = 0, int offccid = 0)
        {
            lock (locker)
            {
                if (coid > 0)
                {
                    try
                    {
                        return BaseConn.Query<OfflineClaims>("select * from offlineclaims where companyid = ? and customerorderid = ?", App.Settings.lastcompanyid, coid).First();
                    }
                    catch (Exception e)
                    {
                        return null;
                    }
                }
                else if (toid > 0)
                {
                    try
                    {
                        return BaseConn.Query<OfflineClaims>("select * from offlineclaims where companyid = ? and transferorderid = ?", App.Settings.lastcompanyid, toid).First();
                    }
                    catch (Exception e)
                    {
                        return null;
                    }
                }
                else if (ccid > 0)
                {
                    try
                    {
                        return BaseConn.Query<OfflineClaims>("select * from offlineclaims where companyid = ? and cyclecountid = ?", App.Settings.lastcompanyid, ccid).First();
                    }
                    catch (Exception e)
                    {
                        return null;
                    }
                }
                else
                {
                    try
                    {
                        return BaseConn.Query<OfflineClaims>("select * from offlineclaims where companyid = ? and offlinecyclecountid = ?", App.Settings.lastcompanyid, offccid).First();
                    }
                    catch (Exception e)
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Unused ids stay 0, so the "&gt; 0" filters in the list methods leave this row out of the
        /// other kinds. Insert errors are reported rather than thrown.
        /// </summary>
        private static void SaveClaim(int userid, int coid = 0, int toid = 0, int ccid = 0, int offccid = 0)
        {
            lock (locker)
            {
                OfflineClaims claim = new OfflineClaims();
                claim.userid = userid;
                claim.transferorderid = toid;
                claim.customerorderid = coid;
                claim.cyclecountid = ccid;
                claim.offlinecyclecountid = offccid;
                claim.companyid = App.Settings.lastcompanyid;

                try
                {
                    BaseConn.Insert(claim);
                }
                catch (Exception e)
                {
                    App.ReportException(e);
                }
            }
        }

        public static void DeleteClaim(OfflineClaims claim)
        {
            lock (locker)
            {
                BaseConn.Delete(claim);
            }
        }

        /// <summary>
        /// Example: SaveClaimOffline(5, toid: 12) looks up the row with transferorderid 12. If one
        /// exists, its userid becomes 5 and it is updated; otherwise a new row is inserted with
        /// transferorderid 12 and the other ids 0. C# locks are re-entrant, so the nested locks in
        /// the helpers do not deadlock on the same thread.
        /// </summary>
        public static void SaveClaimOffline(int userid, int coid = 0, int toid = 0, int ccid = 0, int offccId = 0)
        {
            lock (locker)
            {
                var claim = GetOfflineClaim(coid, toid, ccid, offccId);

                if (claim == null)
                {
                    SaveClaim(userid, coid, toid, ccid, offccId);
                }
                else
                {
                    // Only the user changes; the row keeps its ids and company.
                    claim.userid = userid;

                    try
                    {
                       BaseConn.Update(claim);
                    }
                    catch (Exception e)
                    {
                        App.ReportException(e);
                    }
                }
            }
        }
    }
}
