/*
 * Maps a stored session and its tokens, keyed by an AutoIncrement Id.
 */
using SQLite;

namespace Core.Data
{
    [Table("usersession")]
    public class UserSession
    {
        [PrimaryKey, AutoIncrement] public int Id { get; set; }
        public int UserId { get; set; }
        public int CompanyId { get; set; }
        public string SessionId { get; set; }
        public string AuthToken { get; set; }
        public string AuthNonce { get; set; }
        public DateTime ExpiresAt { get; set; }
        /// <summary>
        /// Compares against UtcNow, so ExpiresAt must be stored in UTC; otherwise expiry shifts by
        /// the time-zone offset.
        /// </summary>
        public bool IsValid => ExpiresAt > DateTime.UtcNow;
    }
}
