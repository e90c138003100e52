/*
 * A receipt body with lowercase member names, built from a Data.Receipt. The constructor copies
 * the header fields and starts an empty item list that the caller fills.
 */
using System.Collections.Generic;

namespace Core.Rest
{
    public class Receipt
    {
        public int receiptid { get; set; }
        public string ponumber { get; set; }
        public int invlocationid { get; set; }
        public int supplierid { get; set; }
        public int warehouseid { get; set; }
        public System.DateTime datedelivered { get; set; }
        /// <summary>
        /// Data resolves to Core.Data because the lookup runs from inside Core.Rest.
        /// </summary>
        public List<Data.ReceivedNoPoItemForRest> items { get; set; }

        public Receipt()
        {
        }

        public Receipt(Data.Receipt recipt)
        {
            this.receiptid = recipt.receiptid;
            this.ponumber = recipt.ponumber;
            this.invlocationid = recipt.invlocationid;
            this.supplierid = recipt.supplierid;
            this.warehouseid = recipt.warehouseid;
            this.datedelivered = recipt.datedelivered;
            // Items are not copied from the source receipt; the list starts empty.
            this.items = new List<Data.ReceivedNoPoItemForRest>();
        }
    }
}
