/*
 * Receivable turns either a transfer order or a purchase order header into one read-only list
 * entry. It has an id, a display id, a supplier or warehouse name, an offline id and an icon
 * glyph. Callers can tell the source from IsTransferOrder.
 */
using Core.Data;
using Core.Lang;
using Core.Rest;

namespace Core.Classes
{
    public class Receivable
    {
        private int id;
        bool isTransferOrder;
        private string altId;
        private string supplierOrWarehouse;
        private int offlineId;
        private string materialIcon;

        public int Id
        {
            get { return id; }
        }
        public int OfflineId
        {
            get { return this.offlineId; }
        }

        public bool IsTransferOrder
        {
            get { return this.isTransferOrder; }
        }

        public string AltId
        {
            get { return altId; }
        }

        public string SupplierOrWarehouse
        { 
            get { return supplierOrWarehouse; } 
        }

        public string MaterialIcon
        {
            get { return materialIcon; }
        }

        public string ShipVia { get; set; }
        public int Shipped { get; set; }

        public Receivable(TransferOrderReceive transferOrder)
        {
            id = transferOrder.TransferOrderId;
            isTransferOrder = true;
            // For example, id 42 gives the lexicon's transfer order text followed by "# 42".
            altId = Lexicon.GetConcept("TRANSFERORDER", true, true) + "# " + id.ToString();
            // OriginWarehouse is dereferenced here, so the transfer order must carry an origin
            // warehouse.
            supplierOrWarehouse = transferOrder.OriginWarehouse.WarehouseName;
            offlineId = transferOrder.OfflineTransferOrderReceiveId;
            materialIcon = "\uEBB8";
            ShipVia = transferOrder.ShipVia;
            Shipped = transferOrder.Shipped;
        }

        /// <summary>
        /// For purchase orders the offline id is 0 and the icon is empty. ShipVia and Shipped keep
        /// their defaults, null and 0.
        /// </summary>
        public Receivable(PurchaseOrderHeader purchaseOrderHeader)
        {
            id = purchaseOrderHeader.pohid;
            isTransferOrder = false;
            altId = Lexicon.GetField("PURCHASEORDER", "POFPONUM", true) + " " + purchaseOrderHeader.pohaltid;
            supplierOrWarehouse = purchaseOrderHeader.suppliername;
            offlineId = 0;
            materialIcon = "";
        }
    }
}
