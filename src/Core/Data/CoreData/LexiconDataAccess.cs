/*
 * Read-only lookups for concepts, per-concept field values and sections, each run on the shared
 * core connection while holding the common lock, so none of them overlaps another locked core
 * query.
 */
using SQLite;

namespace Core.Data;

public class LexiconDataAccess : CoreDataAccess {
    public static List<LexiconConcept> GetConcepts() {
        lock (locker) {
            return CoreConn.Query<LexiconConcept>("select * from cfconcept");
        }
    }

    public static List<LexiconField> GetFields(int conceptId) {
        lock (locker) {
            return CoreConn.Query<LexiconField>("select * from cfvalues where conceptid = ?", conceptId);
        }
    }

    public static List<LexiconSection> GetSections() {
        lock (locker) {
            return CoreConn.Query<LexiconSection>("select * from cfsection");
        }
    }
}
