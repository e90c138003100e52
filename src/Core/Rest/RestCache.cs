/*
 * An in-memory string cache scoped to the logged-in user and warehouse, with optional expiry per
 * entry. One lock guards the dictionary against calls from both callers and the timer thread. Get
 * drops an expired entry when it finds one, and a timer sweep removes the rest. Flush clears
 * entries for all users and warehouses.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Core.Rest
{
    public class RestCache
    {
        private Dictionary<string, CacheStorage> Cache;
        private object Lock;
        /// <summary>
        /// The field keeps a reference to the timer so it stays alive and keeps firing.
        /// </summary>
        private Timer PruneTimer;

        public RestCache()
        {
            this.Cache = new Dictionary<string, CacheStorage>();
            this.Lock = new object();
            var tc = new TimerCallback(Prune);
            // Due time 0 runs Prune at once, then every 300000 ms (five minutes).
            this.PruneTimer = new Timer(tc, null, 0, 300000);
        }

        public string Get(string key)
        {
            lock(this.Lock)
            {
                // Scopes the key to the user and warehouse: user id 7, warehouse id 2 and key
                // "items" give "u7w2items". App.LoggedInUser must be non-null here and in Add.
                key = "u" + App.LoggedInUser.userid + "w" + App.LoggedInUser.whid + key;
                string value = null;
                if(this.Cache.ContainsKey(key))
                {
                    CacheStorage cs = this.Cache[key];
                    if(cs.Expired)
                    {
                        // An expired entry is removed on read and reported as a miss, returning
                        // null.
                        this.Cache.Remove(key);
                    }
                    else
                    {
                        value = cs.Value;
                    }
                }
                return value;
            }
        }

        public void Add(string key, string value)
        {
            // With no expiration the entry lives until Flush.
            this.Add(key, value, null);
        }

        public void Add(string key, string value, DateTime? expiration)
        {
            lock(this.Lock)
            {
                // The indexer overwrites any existing entry under the same scoped key.
                this.Cache["u" + App.LoggedInUser.userid + "w" + App.LoggedInUser.whid + key] = new CacheStorage(value, expiration);
            }
        }

        private void Prune(Object StateObj)
        {
            lock(this.Lock)
            {
                // Keys are gathered first because a Dictionary cannot be changed while it is being
                // enumerated.
                var keysToDelete = new List<string>();
                foreach(var pair in this.Cache)
                {
                    if(pair.Value.Expired)
                    {
                        keysToDelete.Add(pair.Key);
                    }
                }
                foreach(string key in keysToDelete)
                {
                    this.Cache.Remove(key);
                }
            }
        }

        /// <summary>
        /// Clears all entries, including those of other users and warehouses.
        /// </summary>
        public void Flush()
        {
            lock (this.Lock)
            {
                this.Cache.Clear();
            }
        }
    }

    public class CacheStorage
    {
        public string Value { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public bool Expired
        {
            get
            {
                // A null expiration never expires.
                if(this.ExpirationDate != null)
                { 
                    // The expiration is compared against DateTime.UtcNow, so callers should pass
                    // UTC; an expiry exactly equal to now still counts as live.
                    return this.ExpirationDate < DateTime.UtcNow ? true : false;
                }
                return false;
            }
        }

        public CacheStorage(string value, DateTime? expirationDate)
        {
            this.Value = value;
            this.ExpirationDate = expirationDate;
        }
    }
}
