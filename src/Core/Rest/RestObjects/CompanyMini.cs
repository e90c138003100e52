/*
 * JSON shape of a company reference, which Newtonsoft.Json fills from companyid.
 */
using Newtonsoft.Json;

namespace Core.Rest
{
    public class CompanyMini
    {
        [JsonProperty("companyid")]
        public int CompanyId { get; set; }
    }
}
