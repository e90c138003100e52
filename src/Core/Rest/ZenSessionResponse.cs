/*
 * These types deserialize session, single sign-on and database status responses with Newtonsoft.
 * ZenSessionResponse wraps an error, a status and a ZenSession, which holds the session id and a
 * ZenSessionUser. That user has roles, a site skin and an expiry value. SSOStatusResponse reads
 * its SSOStatus from the "body" key. ZenDatabases groups three descriptors of identical shape, one
 * per database, under coredata, referencedata and invdata.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using Core.Classes;
using Core.Data;
using Core.Rest;
using Core.Templates;
using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;
using System.Security.Policy;

namespace Core.Rest
{
    public class ZenSessionResponse
    {
        [JsonProperty("error")]
        public string Error { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("session")]
        public ZenSession Session { get; set; }
    }

    /// <summary>
    /// Each of the three descriptors has its own type but the same five keys. A change to one shape
    /// likely needs the same change in the other two.
    /// </summary>
    public class ZenDatabases
    {
        [JsonProperty("coredata")]
        public ZenSessionCoreData CoreData { get; set; }
        [JsonProperty("referencedata")]
        public ZenSessionReferenceData ReferenceData { get; set; }
        [JsonProperty("invdata")]
        public ZenSessionInvData InvData { get; set; }
    }

    public class ZenSession
    {
        [JsonProperty("id")]
        public string id { get; set; }

        [JsonProperty("user")]
        public ZenSessionUser user { get; set; }
    }

    public class SSOStatusResponse
    {
        [JsonProperty("body")]
        public SSOStatus Status { get; set; }
    }

    public class SSOStatus
    {
        [JsonProperty("domain")]
        public string Domain { get; set; }
        [JsonProperty("clientid")]
        public string ClientId { get; set; }
        [JsonProperty("organizationid")]
        public string OrganizationId { get; set; }
        [JsonProperty("siteskin")]
        public SiteSkin SiteSkin { get; set; }
    }

    public class SiteSkin
    {
        [JsonProperty("app_logo")]
        public string AppLogo { get; set; }
    }

    public class ZenSessionUser
    {
        /// <summary>
        /// The ids userid, whid and customerid are strings here, while companyid is an int. Parsing
        /// fails if the server sends companyid in a form that is not an integer.
        /// </summary>
        [JsonProperty("userid")]
        public string userid { get; set; }

        [JsonProperty("roles")]
        public List<Roles> Roles { get; set; }

        [JsonProperty("username")]
        public string username { get; set; }

        [JsonProperty("whid")]
        public string whid { get; set; }

        [JsonProperty("customerid")]
        public string customerid { get; set; }

        [JsonProperty("companyid")]
        public int companyid { get; set; }

        [JsonProperty("siteskin")]
        public SiteSkin SiteSkin { get; set; }

        /// <summary>
        /// The "sessionexpiry" number is stored as an int under this name. No conversion is
        /// applied.
        /// </summary>
        [JsonProperty("sessionexpiry")]
        public int SessionExpiryHours { get; set; }

        /// <summary>
        /// Roles starts empty, so a user whose JSON has no "roles" key still has an empty list.
        /// </summary>
        public ZenSessionUser()
        {
            this.Roles = new List<Roles>();
        }
    }

    public class Roles
    {
        [JsonProperty("roleid")]
        public int RoleId { get; set; }
        [JsonProperty("rolecode")]
        public string RoleCode { get; set; }
        [JsonProperty("rolename")]
        public string RoleName { get; set; }
    }

    public class ZenSessionCoreData
    {
        [JsonProperty("error")]
        public string Error { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("database")]
        public string Database { get; set; }
        [JsonProperty("databaseMD5")]
        public string MD5 { get; set; }
        /// <summary>
        /// Read from "changesonly" as given. Nothing in these types acts on it.
        /// </summary>
        [JsonProperty("changesonly")]
        public bool ChangesOnly { get; set; }
    }
    public class ZenSessionReferenceData
    {
        [JsonProperty("error")]
        public string Error { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("database")]
        public string Database { get; set; }
        [JsonProperty("databaseMD5")]
        public string MD5 { get; set; }
        [JsonProperty("changesonly")]
        public bool ChangesOnly { get; set; }
    }
    public class ZenSessionInvData
    {
        [JsonProperty("error")]
        public string Error { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("database")]
        public string Database { get; set; }
        [JsonProperty("databaseMD5")]
        public string MD5 { get; set; }
        [JsonProperty("changesonly")]
        public bool ChangesOnly { get; set; }
    }
}
