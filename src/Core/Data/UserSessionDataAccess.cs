/*
 * Stores user sessions in the base database. Lookups by user are scoped to the current company,
 * while lookups by Id use the primary key. UpdateOrSaveSession updates a session that exists and
 * inserts it otherwise.
 */
using Core.Rest;

namespace Core.Data;

public class UserSessionDataAccess : BaseDataAccess {
    public static UserSession GetUserSessionByUserId(int userId) {
        lock (locker) {
            try {
                return BaseConn
                    .Query<UserSession>(
                        "select * from usersession where userid = ? and companyid = ?", userId,
                        App.Settings.lastcompanyid)
                    .FirstOrDefault();
            }
            catch (Exception) {
                return null;
            }
        }
    }

    public static UserSession GetUserSessionById(int offlineId) {
        lock (locker) {
            // Get throws when no session has this key; UpdateOrSaveSession relies on that throw to
            // choose an insert.
            return BaseConn.Get<UserSession>(offlineId);
        }
    }

    private static int SaveSession(UserSession userSession) {
        lock (locker) {
            try {
                BaseConn.Insert(userSession);
                // Returns the Id held on the object after the insert, or -1 if the insert throws.
                return userSession.Id;
            }
            catch (Exception) {
                return -1;
            }
        }
    }

    public static int UpdateOrSaveSession(UserSession userSession) {
        lock (locker) {
            try {
                var currentSession = GetUserSessionById(userSession.Id);
            }
            catch (Exception) {
                return SaveSession(userSession);
            }

            BaseConn.Update(userSession);
            return userSession.Id;
        }
    }
}
