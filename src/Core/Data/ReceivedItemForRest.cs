namespace Core.Data
{
    // receiveditem row joined with its received serial
    public class ReceivedItemForRest : ReceivedItem
    {
        public string serialno { get; set; }
        public int serialinvlocationid { get; set; }
    }
}
