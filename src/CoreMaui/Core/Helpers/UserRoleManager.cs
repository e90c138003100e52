/*
 * Defines the role code strings found on user roles and boolean checks that decide whether a user
 * may use a feature. Each check passes when any role in the list has one of its accepted codes,
 * compared exactly and case-sensitively, so an empty list fails. Most checks take the roles from
 * the caller, but CheckStockAdjustmentRole and CheckManageCycleCountClaimRole load them for
 * App.LoggedInUser through UserDataAccess. The file also maps the itemmasterwh SQLite table to
 * ItemMasterWh.
 */
using Core.Data;
using System.Collections.Generic;

namespace Core
{
    public static class UserRoleManager
    {
        /// <summary>
        /// Codes are compared with Roles.rolecode using ordinal string equality, so a changed
        /// letter or case here breaks every check that uses that code.
        /// </summary>
        public const string TransferRoleCode = "TRANSFER";
        public const string AdminRoleCode = "ADMIN";
        public const string EldeliaRoleCode= "UBIQ";
        public const string AccountOwnerRoleCode = "ACCTOWNER";
        public const string ManagerRoleCode = "MANAGER";
        public const string BuyerRoleCode = "BUYER";
        public const string ReceiveRoleCode = "RECEIVE";
        public const string PickerRoleCode = "PICK";
        public const string PutawayRoleCode = "PUTAWAY";
        public const string ApproverRoleCode = "APPROVER";
        public const string StockRoleCode = "STOCK";
        public const string SalesRoleCode = "SALES";
        public const string CreateOrdersRoleCode = "CREATEORD";
        public const string ViewOrdersRoleCode = "VIEWORD";
        public const string AssemblyRoleCode = "ASSEMBLY";
        public const string AllocateRoleCode = "ALLOCATE";
        public const string MobileRoleCode = "MOBILE";
        public const string PackRoleCode = "PACK";
        public const string ShipRoleCode = "SHIP";
        public const string IssueRoleCode = "ISSUE";
        public const string KitAdminRoleCode = "KITITEM";
        public const string VendorCatalogRoleCode = "VENDCAT";
        public const string VenderRoleCode = "VENDOR";
        public const string OperationGroupRoleCode = "OPGRP";
        public const string AdministrationGroupRoleCode = "ADMINGRP";
        public const string ItemAdminRoleCode = "ITEMADMIN";
        public const string ItemAdminInternalDetailRoleCode = "ITEMINT";
        public const string ItemAdminSalesDetailRoleCode = "ITEMSALE";
        public const string ItemAdminImageRoleCode = "ITEMIMAGE";
        public const string ItemAdminAddRoleCode = "ITEMADD";
        public const string ItemAdminEditRoleCode = "ITEMEDIT";
        public const string ItemAdminAssemblyRoleCode = "ITEMASSEMB";
        public const string CustomerAdminRoleCode = "CUSTADMIN";
        public const string CustomerRoleCode = "CUST";
        public const string DaemonRoleCode = "SYSTEM";
        public const string ImporterRoleCode = "IMPORT";        
        public const string ExporterRoleCode = "EXPORT";
        public const string DataImporterRoleCode = "DATAIMPORTER";
        public const string ViewInventoryRoleCode = "VIEWINV";
        public const string ViewShippedRoleCode = "VIEWSHIPPD";
        public const string ReportManagerRoleCode = "REPMAN";
        public const string InboundsReportRoleCode = "INBREP";
        public const string PurchasingReportsRoleCode = "PURREP";
        public const string InventoryReportsRoleCode = "INVREP";
        public const string OrderFullfillmentReportsRoleCode = "FULREP";
        public const string ShipmentsReportRoleCode = "SHIPREP";
        public const string ClientChargesEditRoleCode = "EDITCHARGE";
        public const string ClientChargesAddRoleCode = "ADDCHARGE";
        public const string ClientChargesViewRoleCode = "VIEWCHARGE";
        public const string AdminReportsRoleCode = "ADMINREP";
        public const string AdminIntegrationsRoleCode = "MNGINTGR";
        public const string BuyerEditUFRoleCode = "BUYEDITUFS";
        public const string ViewInvStockRoleCode = "VIEWINSTCK";
        public const string ViewInvLocationRoleCode = "VIEWINVLOC";
        public const string ViewInvSupplierRoleCode = "VIEWINVSUP";
        public const string ViewInvParRoleCode = "VIEWINVPAR";
        public const string ViewInvKitsRoleCode = "VIEWINVKIT";
        public const string ViewInvAssemblyRoleCode = "VIEWINVASS";
        public const string ViewInvWarehousesRoleCode = "VIEWINVWHS";
        public const string ManageCycleCountClaimRoleCode = "MNGCCLAIMS";
        /// <summary>
        /// Passes for ADMIN, OPGRP, MANAGER or RECEIVE; a null list throws instead of returning
        /// false, since Exists is called on it.
        /// </summary>
        public static bool CheckReceiveRole(List<Roles> userRoles)
        {

            return userRoles.Exists(r => r.rolecode == AdminRoleCode || r.rolecode == OperationGroupRoleCode || r.rolecode == ManagerRoleCode || r.rolecode == ReceiveRoleCode);
        }

        /// <summary>
        /// Only ADMIN or MOBILE pass; unlike most checks here, OPGRP and MANAGER do not.
        /// </summary>
        public static bool CheckChangeWarehouse(List<Roles> userRoles)
        {

            return userRoles.Exists(r => r.rolecode == AdminRoleCode || r.rolecode == MobileRoleCode);
        }

        /// <summary>
        /// ADMIN, OPGRP or APPROVER pass; MANAGER on its own does not.
        /// </summary>
        public static bool CheckAuthorizeAdjustmentsRole(List<Roles> userRoles)
        {

            return userRoles.Exists(r => r.rolecode == AdminRoleCode || r.rolecode == OperationGroupRoleCode || r.rolecode == ApproverRoleCode);
        }

        /// <summary>
        /// The widest check, with eleven codes that pass, including CUST, BUYER, PICK and PUTAWAY,
        /// so a user whose only role is CUST also passes.
        /// </summary>
        public static bool CheckViewInventoryRole(List<Roles> userRoles)
        {

            return userRoles.Exists(r => r.rolecode == AdminRoleCode || r.rolecode == OperationGroupRoleCode || r.rolecode == ManagerRoleCode || r.rolecode == ApproverRoleCode || r.rolecode == StockRoleCode || r.rolecode == ViewInventoryRoleCode || r.rolecode == AllocateRoleCode || r.rolecode == PickerRoleCode || r.rolecode == BuyerRoleCode || r.rolecode == CustomerRoleCode || r.rolecode == PutawayRoleCode);
        }

        /// <summary>
        /// Passes for ADMIN, OPGRP, MANAGER or PICK.
        /// </summary>
        public static bool CheckPickerRole(List<Roles> userRoles)
        {

            return userRoles.Exists(r => r.rolecode == AdminRoleCode || r.rolecode == OperationGroupRoleCode || r.rolecode == ManagerRoleCode || r.rolecode == PickerRoleCode);
        }

        /// <summary>
        /// Takes ADMIN, OPGRP and MANAGER, as the receive check does, plus APPROVER and STOCK, but
        /// not RECEIVE.
        /// </summary>
        public static bool CheckStockTakerRole(List<Roles> userRoles)
        {

            return userRoles.Exists(r => r.rolecode == AdminRoleCode || r.rolecode == OperationGroupRoleCode || r.rolecode == ManagerRoleCode || r.rolecode == ApproverRoleCode || r.rolecode == StockRoleCode);
        }
        /// <summary>
        /// Loads the roles itself, so App.LoggedInUser must be set; only ADMIN or APPROVER pass,
        /// which is stricter than the stock-taker check.
        /// </summary>
        public static bool CheckStockAdjustmentRole()
        {
            var userRoles = UserDataAccess.GetAllUserRoles(App.LoggedInUser.userid);

            return userRoles.Exists(r => r.rolecode == AdminRoleCode || r.rolecode == ApproverRoleCode);
        }

        /// <summary>
        /// Passes for ADMIN, OPGRP or TRANSFER.
        /// </summary>
        public static bool CheckTransferRole(List<Roles> rolecodes)
        {
            return rolecodes.Exists(r => r.rolecode == AdminRoleCode || r.rolecode == OperationGroupRoleCode || r.rolecode == TransferRoleCode);
        }

        /// <summary>
        /// Also loads the roles for App.LoggedInUser; ADMIN or MNGCCLAIMS pass.
        /// </summary>
        public static bool CheckManageCycleCountClaimRole()
        {
            var userRoles = UserDataAccess.GetAllUserRoles(App.LoggedInUser.userid);
            return userRoles.Exists(r => r.rolecode == AdminRoleCode || r.rolecode == ManageCycleCountClaimRoleCode);
        }

    }

    /// <summary>
    /// sqlite-net maps this class to the itemmasterwh table, using the property names as column
    /// names.
    /// </summary>
    [SQLite.Table("itemmasterwh")]
    public class ItemMasterWh
    {
        /// <summary>
        /// imasterwhid is the auto-incremented primary key, so SQLite assigns it on insert.
        /// </summary>
        [SQLite.PrimaryKey]
        [SQLite.AutoIncrement]
        public int imasterwhid { get; set; }
        public int imasterid { get; set; }
        public int warehouseid { get; set; }
        public double reorderlvl { get; set; }
        public double parlevel { get; set; }
        /// <summary>
        /// MaxLength(30) sets the size of this column when sqlite-net creates the table.
        /// </summary>
        [SQLite.MaxLength(30)]
        public string defaultloc { get; set; }
        public int imasterwhilid { get; set; }
        public int instock { get; set; }   
        public int requestqty { get; set; }
        public int availableqty { get; set; }
        public string imasterimage { get; set; }
        public string imastersku { get; set; }
        public string imasterdesc { get; set; }
    }

}
