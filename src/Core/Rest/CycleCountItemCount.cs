/*
 * Holds one item's tally inside a cycle count: the expected, found and damaged quantities for an
 * item master id, with its lot, expiry and serial. It can be built from a CycleCountLocationCount
 * record, which copies each tally field across except Unexpected.
 */
using Newtonsoft.Json;
using Core.Data;

namespace Core.Rest;

public class CycleCountItemCount
{
    [JsonProperty("imasterid")]
    public int IMasterId { get; set; }
    [JsonProperty("lotnumber")]
    public string LotNumber { get; set; }
    [JsonProperty("expirationdate")]
    public DateTime? ExpirationDate { get; set; }
    [JsonProperty("serial")]
    public string Serial { get; set; }
    [JsonProperty("expected")]
    public double Expected { get; set; }
    [JsonProperty("found")]
    public double Found { get; set; }
    [JsonProperty("damaged")]
    public double Damaged { get; set; }

    /// <summary>
    /// Draft and Unexpected have no explicit JSON names; Draft is only filled by the copying
    /// constructor.
    /// </summary>
    public int Draft { get; set; }
    public int Unexpected { get; set; }

    public CycleCountItemCount()
	{
    }

    /// <summary>
    /// Dereferences count without a null check, so it needs a non-null record; Unexpected keeps its
    /// default of 0.
    /// </summary>
    public CycleCountItemCount(CycleCountLocationCount count)
    {
        this.IMasterId = count.imasterid;
        this.LotNumber = count.lotnumber;
        this.ExpirationDate = count.expirationdate;
        this.Serial = count.serial;
        this.Expected = count.expected;
        this.Found = count.found;
        this.Damaged = count.damaged;
        this.Draft = count.draft;
    }
}
