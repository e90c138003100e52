/*
 * Two user shapes from the JSON service. UserMini reads the keys userid, username and usertheme.
 * UserMiniNewRest maps id and name onto the same-named UserId and UserName properties.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using Core.Classes;
using Core.Data;
using Core.Rest;
using Core.Templates;
using Newtonsoft.Json;
using SQLite;
using System.Security.Policy;

namespace Core.Rest
{
    public class UserMini
    {
        [JsonProperty("userid")]
        public int UserId { get; set; }
        [JsonProperty("username")]
        public string UserName { get; set; }
        [JsonProperty("usertheme")]
        public int UserTheme { get; set; }
    }

    public class UserMiniNewRest
    {
        [JsonProperty("id")]
        public int UserId { get; set; }
        [JsonProperty("name")]
        public string UserName { get; set; }
    }
}
