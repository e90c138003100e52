/*
 * Maps each form field, grouped by record type, to an uppercase code string. The groups include
 * shipment, work order, customer, address, purchase order, customer order, transfer order, client,
 * cycle count, item, supplier, warehouse and location. Most codes are a per-group prefix followed
 * by a short field token. Several groups borrow another group's prefix, and a few entries are bare
 * group codes, so a prefix alone does not reliably identify the group. Values are matched as exact
 * text.
 */
namespace Core.Lang
{
    public static class Fields
    {
        /// <summary>
        /// Prefixes in use: SHF for shipment, WOF for work order, CF for customer, AF and CF for
        /// address, DF for delivery, POF for purchase order, COF and CO for customer order, TOF and
        /// COF for transfer order, CLF for client, CCF for cycle count, IMF for item, SF for
        /// supplier, WHF for warehouse and LF for location.
        /// </summary>
        public const string ShipmentFieldCarrier = "SHFCARRIER";
        public const string ShipmentFieldService = "SHFSERVICE";
        public const string ShipmentFieldTrackingNo = "SHFTNO";

        /// <summary>
        /// PROJECTNO also appears under POF and COF, and QTY under POF, IMF and TOF, so only the
        /// prefix keeps those codes apart.
        /// </summary>
        public const string WorkOrderFieldProjectNo = "WOFPROJECTNO";
        public const string WorkOrderFieldWONUM = "WOFWONUM";
        public const string WorkOrderFieldQty = "WOFQTY";
        public const string WorkOrderFieldQtyBuilt = "WOFQTYBUILT";

        public const string CustomerFieldTitle = "CFTITLE";
        public const string CustomerFieldName = "CFNAME";
        public const string CustomerFieldSurname = "CFSURNAME";
        public const string CustomerFieldEmailAddress = "CFEMAIL";
        public const string CustomerFieldPhone = "CFPHONE";
        public const string CustomerFieldAccountNumber = "CFACCOUNT";
        public const string CustomerFieldCompanyName = "CFCOMPANY";
        public const string CustomerFieldFax = "CFFAX";
        public const string CustomerFieldMobile = "CFMOBILE";

        public const string AddressFieldAddress = "AFADDRESS";
        /// <summary>
        /// The six address codes from city to billing reuse the customer CF prefix, while address
        /// and code use AF; none of them equals a customer code.
        /// </summary>
        public const string AddressFieldCity = "CFCITY";
        public const string AddressFieldState = "CFSTATE";
        public const string AddressFieldCountry = "CFCOUNTRY";
        public const string AddressFieldZip = "CFZIP";
        public const string AddressFieldShipping = "CFSHIPPING";
        public const string AddressFieldBilling = "CFBILLING";
        public const string AddressFieldCode = "AFCODE";

        public const string DeliveryFieldReceiptNo = "DFRECEIPTNO";
        public const string DeliveryFieldReceiptNotes = "DFRECEIPTNOTES";
        public const string DeliveryFieldReceive = "DFRECEIVE";
        public const string DeliveryFieldReceiptLoc = "DFRECEIPTLOC";

        public const string PurchaseOrderFieldPONum = "POFPONUM";
        /// <summary>
        /// The value is spelled as shown and differs from the field name, so it must be copied as
        /// written, not rebuilt from the name.
        /// </summary>
        public const string PurchaseOrderFieldRequiredBy = "POFREQURIEBY";
        public const string PurchaseOrderFieldShipMethod = "POFSHIPMETHOD";
        /// <summary>
        /// The token in this value does not follow the field name.
        /// </summary>
        public const string PurchaseOrderFieldDirectAccess = "POFDIRADDR";
        public const string PurchaseOrderFieldTerms = "POFTERMS";
        public const string PurchaseOrderFieldProjectNo = "POFPROJECTNO";
        public const string PurchaseOrderFieldContact = "POFCONTACT";
        public const string PurchaseOrderFieldCompany = "POFCOMPANY";
        public const string PurchaseOrderFieldUserfield1 = "POFUSERFIELD1";
        public const string PurchaseOrderFieldUserfield2 = "POFUSERFIELD2";
        public const string PurchaseOrderFieldUserfield3 = "POFUSERFIELD3";
        public const string PurchaseOrderFieldMyList1 = "POFMYLIST1";
        public const string PurchaseOrderFieldMyList2 = "POFMYLIST2";
        public const string PurchaseOrderFieldNotes = "POFNOTES";
        public const string PurchaseOrderFieldDropShip = "POFDROPSHIP";
        public const string PurchaseOrderFieldQty = "POFQTY";

        public const string CustomerOrderFieldSource = "COFSOURCE";
        public const string CustomerOrderFieldExtOrderNo = "COFEXTORDERNO";
        public const string CustomerOrderFieldOrderNo = "COFORDERNO";
        public const string CustomerOrderFieldProjectNo = "COFPROJECTNO";
        public const string CustomerOrderFieldOrderDiscount = "COFORDERDISCOUNT";
        public const string CustomerOrderFieldItemDiscount = "COFITEMDISCOUNT";
        public const string CustomerOrderFieldUserfield1 = "COFUSERFIELD1";
        public const string CustomerOrderFieldUserfield2 = "COFUSERFIELD2";
        public const string CustomerOrderFieldUserfield3 = "COFUSERFIELD3";
        public const string CustomerOrderFieldMyList1 = "COFMYLIST1";
        public const string CustomerOrderFieldMyList2 = "COFMYLIST2";
        public const string CustomerOrderFieldPlacedOn = "COFORDERPLACEDON";
        public const string CustomerOrderFieldOnHold = "COFORDERONHOLD";
        public const string CustomerOrderFieldHoldUntil = "COFORDERHOLDUNTIL";
        public const string CustomerOrderFieldCompletedOn = "COFORDERCOMPLETEDON";
        public const string CustomerOrderFieldAlreadyShipped = "COFORDERSHIPPED";
        public const string CustomerOrderFieldShipVia = "COFSHIPVIA";
        public const string CustomerOrderFieldShipViaConfirm = "COFSHIPVIACONFIRM";
        /// <summary>
        /// This code and the last three of the group use CO without the F, so searching for COF
        /// alone misses them.
        /// </summary>
        public const string CustomerOrderFieldDryIceWeight = "CODRYICEWEIGHT";
        public const string CustomerOrderFieldShipFrom = "COFSHIPFROM";
        public const string CustomerOrderFieldOrderTotal = "COFORDERTOTAL";
        public const string CustomerOrderFieldBuyerPaidShipping = "COFBUYERPAIDSHIPPING";
        public const string CustomerOrderFieldShipNotes = "COFSHIPNOTES";
        public const string CustomerOrderFieldNoteFromCustomer = "COFNOTESFROMCUSTOMER";
        public const string CustomerOrderFieldAllocateUrl = "COALLOCURL";
        public const string CustomerOrderFieldNotificationEmail = "CONOTIFICATIONEMAIL";
        public const string CustomerOrderFieldPackageField = "COPACKAGESKU";

        public const string TransferOrderFieldDeliverTo = "TOFDELIVERTO";
        public const string TransferOrderFieldDeliverFrom = "TOFDELIVERFROM";
        /// <summary>
        /// Four transfer order codes use the customer order COF prefix; only DeliverTo, DeliverFrom
        /// and Quantity use TOF.
        /// </summary>
        public const string TransferOrderFieldTransferNo = "COFTRANSFERNO";
        public const string TransferOrderFieldRequireBy = "COFREQDBY";
        /// <summary>
        /// This has the same value as CustomerOrderFieldShipVia, so anything keyed by the string
        /// sees a single key for both fields.
        /// </summary>
        public const string TransferOrderFieldShipVia = "COFSHIPVIA";
        public const string TransferOrderFieldNotes = "COFNOTES";
        public const string TransferOrderFieldQuantity = "TOFQTY";

        public const string ClientFieldName = "CLFNAME";
        public const string ClientFieldEmail = "CLFEMAIL";
        public const string ClientFieldPhone = "CLFPHONE";
        public const string ClientFieldFax = "CLFFAX";
        public const string ClientFieldContact = "CLFCONTACT";
        public const string ClientFieldCode = "CLFCODE";

        public const string CycleCountFieldNumber = "CCFNUMBER";
        public const string CycleCountFieldDateStarted = "CCFDATESTARTED";
        public const string CycleCountFieldDateCompleted = "CCFDATECOMPLETED";
        public const string CycleCountFieldAnomaly = "CCFANOMALY";
        public const string CycleCountFieldCountedBy = "CCFCOUNTEDBY";
        public const string CycleCountFieldOpenedBy = "CCFOPENEDBY";
        public const string CycleCountFieldCompletedBy = "CCFCOMPLETEDBY";
        /// <summary>
        /// ViewedBy maps to CCFREVIEWEDBY; the value, not the name, is what gets matched.
        /// </summary>
        public const string CycleCountFieldViewedBy = "CCFREVIEWEDBY";
        public const string CycleCountFieldAccuracy = "CCFACCURACY";
        public const string CycleCountFieldDamaged = "CCFDAMAGED";
        /// <summary>
        /// The field name is spelled Cylce and the value is CCFEXPECTED; references must use the
        /// name as written.
        /// </summary>
        public const string CylceCountFieldExpected = "CCFEXPECTED";
        public const string CycleCountFieldFound = "CCFFOUND";
        public const string CycleCountFieldMissing = "CCFMISSING";

        /// <summary>
        /// Holds the bare group code ITEMMASTER, identical to Concepts.ItemsConcept, rather than an
        /// IMF field code.
        /// </summary>
        public const string ItemsField = "ITEMMASTER";
        public const string ItemsFieldSKU = "IMFSKU";
        public const string ItemsFieldUPCEAN = "IMFUPCEAN";
        public const string ItemsFieldDescription = "IMFDESCRIPTION";
        /// <summary>
        /// Several item codes shorten their token, such as DefaultCost to IMFDEFCOST, so values
        /// cannot be derived from names.
        /// </summary>
        public const string ItemsFieldManufacturerWebsite = "IMFMFCWEBSITE";
        public const string ItemsFieldVendorCode = "IMFVENDORCODE";
        public const string ItemsFieldCategory = "IMFCATEGORY";
        public const string ItemsFieldUOM = "IMFUOM";
        public const string ItemsFieldDefaultCost = "IMFDEFCOST";
        public const string ItemsFieldUnitCost = "IMFUNITCOST";
        public const string ItemsFieldWeight = "IMFWEIGHT";
        public const string ItemsFieldEconOrder = "IMFECONORDER";
        public const string ItemsFieldLeadTime = "IMFLEADTIME";
        public const string ItemsFieldKit = "IMFKIT"; 
        public const string ItemsFieldFinishedGoods = "IMFFINISHED";
        public const string ItemsFieldRawMaterial = "IMFRAWMAT";
        public const string ItemsFieldNonInventory = "IMFNONINV";
        public const string ItemsFieldSerializable = "IMFSERIALIZE";
        public const string ItemsFieldSerialNo = "IMFSERIALNO";
        public const string ItemsFieldPerishable = "IMFPERISHABLE";
        public const string ItemsFieldPerishDate = "IMFPERISHDATE";
        public const string ItemsFieldTrackLot = "IMFTRACKLOT";
        public const string ItemsFieldLotNo = "IMFLOTNO";
        public const string ItemsFieldActive = "IMFACTIVE";
        public const string ItemsFieldSalesPrice = "IMFPRICE";
        public const string ItemsFieldSalesName = "IMFSALESNAME";
        public const string ItemsFieldSalesDescription = "IMFSALESDESC";
        public const string ItemsFieldUserfield1 = "IMFUSERFIELD1";
        public const string ItemsFieldUserfield2 = "IMFUSERFIELD2";
        public const string ItemsFieldUserfield3 = "IMFUSERFIELD3";
        public const string ItemsFieldUserfield4 = "IMFUSERFIELD4";
        public const string ItemsFieldUserfield5 = "IMFUSERFIELD5";
        /// <summary>
        /// The field name is spelled Userfiled6, while its value is IMFUSERFIELD6.
        /// </summary>
        public const string ItemsFieldUserfiled6 = "IMFUSERFIELD6";
        public const string ItemsFieldNotes = "IMFNOTES";
        public const string ItemsFieldOrderLimit = "IMFORDERLIMIT";
        public const string ItemsFieldReorderLvl = "IMFREORDER";
        public const string ItemsFieldParLevel = "IMFPARLEVEL";
        public const string ItemsFieldRRP = "IMFRRP";
        public const string ItemsFieldComponentOf = "IMFCOMPONENTOF";
        public const string ItemsFieldBillOfMaterial = "IMFBILLOFMAT";
        public const string ItemsFieldComponent = "IMFCOMPONENT";
        public const string ItemsFieldQty = "IMFQTY";

        /// <summary>
        /// Holds just the prefix SF, unlike the item, warehouse and location group entries, which
        /// repeat their concept code.
        /// </summary>
        public const string SuppliersField = "SF";
        public const string SuppliersFieldName = "SFNAME";
        public const string SuppliersFieldOfficePhone = "SFOFFICEPHONE";
        public const string SuppliersFieldOfficeFax = "SFOFFICEFAX";
        public const string SuppliersFieldWebsite = "SFWEBSITE";
        public const string SuppliersFieldAccountInformation = "SFACCOUNTINFO";
        /// <summary>
        /// The account number code uses the AF prefix instead of SF.
        /// </summary>
        public const string SuppliersFieldAccountNo = "AFACCOUNTNO";
        public const string SuppliersFieldAccountTerms = "SFACCOUNTTERMS";
        public const string SuppliersFieldMainContact = "SFMAINCONTACT";
        public const string SuppliersFieldMainName = "SFMAINNAME";
        public const string SuppliersFieldMainEmail = "SFMAINEMAIL";
        public const string SuppliersFieldAlternativeContact = "SFALTCONTACT";
        public const string SuppliersFieldAltName = "SFALTNAME";
        public const string SuppliersFieldAltEmail = "SFALTEMAIL";

        /// <summary>
        /// Equals Concepts.WarehouseConcept; the actual warehouse field codes use WHF.
        /// </summary>
        public const string WarehouseField = "WAREHOUSE";
        public const string WarehouseFieldName = "WHFNAME";
        public const string WarehouseFieldPhone = "WHFPHONE";
        public const string WarehouseFieldTimezone = "WHFTIMEZONE";

        /// <summary>
        /// Equals Concepts.LocationConcept; the actual location field codes use LF.
        /// </summary>
        public const string LocationField = "LOCATION";
        public const string LocationFieldCode = "LFCODE";
        /// <summary>
        /// This is the only code with an underscore: the location code value followed by _PARENT.
        /// </summary>
        public const string LocationFieldParentCode = "LFCODE_PARENT";
        public const string LocationFieldName = "LFNAME";
        public const string LocationFieldDescription = "LFDESC";
        public const string LocationFieldDefault = "LFDEFAULT";
        public const string LocationFieldGoodsIn = "LFGOODSIN";
        public const string LocationFieldGoodsOut = "LFGOODSOUT";
    }
}
