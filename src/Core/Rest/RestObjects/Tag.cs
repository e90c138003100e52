/*
 * Maps a tag from JSON: its id, its text under the key "tag", and a note.
 */
using Core.Data;
using Core.Rest;
using Newtonsoft.Json;

namespace Core.Rest
{
    public class Tag
    {
        [JsonProperty("id")]
        public int TagId { get; set; }
        [JsonProperty("tag")]
        public string Name { get; set; }
        [JsonProperty("note")]
        public string Note { get; set; }
    }
}
