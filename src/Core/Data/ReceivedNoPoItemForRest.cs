namespace Core.Data
{
    // received item of a receipt joined with its received serial
    public class ReceivedNoPoItemForRest : ReceivedNoPoItem
    {
        public string serialno { get; set; }
        public int serialinvlocationid { get; set; }
    }
}
