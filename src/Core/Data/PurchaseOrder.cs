/*
 * Extends the purchase order header with its list of lines.
 */
using Core.TelriLia;

namespace Core.Data
{
    public class PurchaseOrder : PurchaseOrderHeader
    {
        public List<PurchaseOrderLine> Items { get; set; }

        /// <summary>
        /// Copies the listed header fields one by one from another header onto this object; Items
        /// is left as it was, a null argument throws on the first read, and a field added to the
        /// header is not copied until it is added here.
        /// </summary>
        public void MapHeaderFields(PurchaseOrderHeader purchaseOrderHeader)
        {
            pohid = purchaseOrderHeader.pohid;
            pohaltid = purchaseOrderHeader.pohaltid;
            whid = purchaseOrderHeader.whid;
            pohrequiredby = purchaseOrderHeader.pohrequiredby;
            pohshipmethod = purchaseOrderHeader.pohshipmethod;
            pohterms = purchaseOrderHeader.pohterms;
            pohpreparedby = purchaseOrderHeader.pohpreparedby;
            pohprepareddate = purchaseOrderHeader.pohprepareddate;
            pohsupplierid = purchaseOrderHeader.pohsupplierid;
            clientid = purchaseOrderHeader.clientid;
            pohcreateddate = purchaseOrderHeader.pohcreateddate;
            purchasedforclient = purchaseOrderHeader.purchasedforclient;
            notes = purchaseOrderHeader.notes;
            suppliername = purchaseOrderHeader.suppliername;
            colorIndex = purchaseOrderHeader.colorIndex;
        }
    }
}
