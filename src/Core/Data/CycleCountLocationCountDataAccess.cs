/*
 * Stores and reads cycle count and stock adjustment data in the local database so counting can go
 * on without a connection. Claimed counts and their locations are copied into offline tables along
 * with their expected item masters. Counted results go into cyclecountlocationcomplete as draft or
 * final rows, and stock adjustments go into their own header and item tables. Every database call
 * runs inside lock (locker), and most queries are scoped to App.Settings.lastcompanyid, several
 * also to the logged-in user or warehouse. Rows are found by their online ids or, when those are
 * zero, by locally generated offline ids, and converter methods map between offline rows and
 * Core.Rest models.
 */
using System.Collections.Generic;
using System;
using Core;
using Core.Rest;
using System.Linq;

namespace Core.Data
{
	public class CycleCountLocationCountDataAccess : BaseDataAccess
	{
		public CycleCountLocationCountDataAccess()
		{
		}

		/// <summary>
		/// Groups the current user's final (draft = 0) location counts for the current company by
		/// the four ids on each row. Each row becomes one CycleCountItemCount in the list under its
		/// key. For example, two rows that share cycle count 5, location 9 and offline ids 0 and 0
		/// produce one entry whose list holds two items.
		/// </summary>
		public static Dictionary<Tuple<int, int, int, int>, List<CycleCountItemCount>> GetCycleCountLocationCountsForRest()
		{
			List<CycleCountLocationCount> rows = new List<CycleCountLocationCount>();
			lock (locker)
			{
				// The query runs inside the lock, but the loop below only works on the
				// materialised list, so building the dictionary happens outside the lock.
				rows = (from x in BaseConn.Query<CycleCountLocationCount>(
					"select * from cyclecountlocationcomplete where userid = ? and companyid = ? and draft = 0 " +
					"order by cyclecountid",
					App.LoggedInUser.userid,
					App.Settings.lastcompanyid
					) select x).ToList();
			}
			//Key to dictionary is {online cycle count id, online cycle count location id, offline cycle count id, offline cycle count location id}
			Dictionary<Tuple<int, int, int, int>, List<CycleCountItemCount>> retVal = new Dictionary<Tuple<int, int, int, int>, List<CycleCountItemCount>>();
			foreach (CycleCountLocationCount ccLocCount in rows)
			{
				Tuple<int, int, int, int> dictKey = new Tuple<int, int, int, int>(
						ccLocCount.cyclecountid,
						ccLocCount.cyclecountlocationid,
						ccLocCount.offlinecyclecountid,
						ccLocCount.offlinecyclecountlocationid
				);
				// Adds a new list the first time a key is seen, so later rows with the same four
				// ids append to it instead of overwriting it.
				if (!retVal.ContainsKey(dictKey))
				{
					retVal.Add(dictKey, new List<CycleCountItemCount>());
				}
				retVal[dictKey].Add(new CycleCountItemCount(ccLocCount));
			}
			return retVal;
		}

		/// <summary>
		/// Returns the final (non-draft) counted rows for one offline cycle count, filtered to the
		/// logged-in user and current company. The result is an empty list when nothing has been
		/// finalised.
		/// </summary>
		public static List<CycleCountLocationCount> GetCompletedLocationsByOfflineCycleCountId(int offlineCycleCountId)
		{
			List<CycleCountLocationCount> rows = new List<CycleCountLocationCount>();
			lock (locker)
			{
				rows = (from x in BaseConn.Query<CycleCountLocationCount>(
					"select * from cyclecountlocationcomplete where offlinecyclecountid = ? and userid = ? and companyid = ? and draft = 0",
					offlineCycleCountId,
					App.LoggedInUser.userid,
					App.Settings.lastcompanyid
				) select x).ToList();
			}
			return rows;
		}

		/// <summary>
		/// Writes each given row back with BaseConn.Update inside one lock, so no other locked
		/// access runs between the updates.
		/// </summary>
		public static void updateCompletedCycleCountLocations(List<CycleCountLocationCount> completedCycleCountLocations)
		{
			lock (locker)
			{
				foreach (CycleCountLocationCount row in completedCycleCountLocations)
				{
					BaseConn.Update(row);
				}
			}
		}

		/// <summary>
		/// A positive CycleCountId marks a location that exists on the server, so its draft rows
		/// are matched by online ids. Otherwise the offline ids are used, because those are the
		/// only ids such a location has. Example: CycleCountId 0 with offline ids 3 and 11 deletes
		/// the drafts where offlinecyclecountid = 3 and offlinecyclecountlocationid = 11.
		/// </summary>
		public static void deleteDraftCountsForCycleCountLocation(CycleCountLocation cycleCountLocation)
		{
			bool online = cycleCountLocation.CycleCountId > 0;
			string commandText = (online) ? "cyclecountid = ? and cyclecountlocationid = ?" : "offlinecyclecountid = ? and offlinecyclecountlocationid = ?";
			lock (locker)
			{
				// Only draft = 1 rows are removed, so final counts for the same location stay. The
				// parameter order must match the placeholders: cycle count id, then location id,
				// then company.
				BaseConn.Query<CycleCountLocationCount>("delete from cyclecountlocationcomplete where " + commandText + " and companyid = ? and draft = 1", (online) ? cycleCountLocation.CycleCountId : cycleCountLocation.OfflineCycleCountId, (online) ? cycleCountLocation.CycleCountLocationId : cycleCountLocation.OfflineCycleCountLocationId, App.Settings.lastcompanyid);
			}
		}

		/// <summary>
		/// Replaces a location's draft counts with the given items, stored as draft or final
		/// according to the flag. Calling deleteDraftCountsForCycleCountLocation first keeps
		/// repeated draft saves from piling up copies. The nested lock in that call does not
		/// deadlock, because a C# lock can be taken again by the thread that already holds it.
		/// </summary>
		public static void SaveCycleCountLocationCountFromRest(CycleCountLocation cycleCountLocation, List<CycleCountItemCount> items, bool draft)
		{
			lock (locker)
			{
				deleteDraftCountsForCycleCountLocation(cycleCountLocation);
				foreach (CycleCountItemCount item in items)
				{
					// Each item becomes one row carrying both the online and offline ids of its
					// location, so later lookups can match either id set.
					CycleCountLocationCount ccLocCount = new CycleCountLocationCount();
					ccLocCount.userid = App.LoggedInUser.userid;
					ccLocCount.cyclecountid = cycleCountLocation.CycleCountId;
					ccLocCount.cyclecountlocationid = cycleCountLocation.CycleCountLocationId;
					ccLocCount.imasterid = item.IMasterId;
					ccLocCount.lotnumber = item.LotNumber;
					ccLocCount.expirationdate = item.ExpirationDate;
					ccLocCount.serial = item.Serial;
					ccLocCount.expected = item.Expected;
					ccLocCount.found = item.Found;
					ccLocCount.damaged = item.Damaged;
					ccLocCount.companyid = App.Settings.lastcompanyid;
					ccLocCount.offlinecyclecountid = cycleCountLocation.OfflineCycleCountId;
					ccLocCount.offlinecyclecountlocationid = cycleCountLocation.OfflineCycleCountLocationId;
					ccLocCount.locationid = cycleCountLocation.Location.Id;
					// The draft flag is stored as an integer, 1 or 0, which matches the draft = 0
					// and draft = 1 filters used by the queries in this class.
					ccLocCount.draft = (draft) ? 1 : 0; 
					ccLocCount.unexpected = item.Unexpected;

					BaseConn.Insert(ccLocCount);
				}
			}
		}

		/// <summary>
		/// Inserts the converted header, then reads back the newest offlinecyclecount row by rowid.
		/// Inside the lock that row is the one just inserted, so the returned object carries the
		/// locally generated offlinecyclecountid.
		/// </summary>
		public static OfflineCycleCount SaveClaimedCycleCountOffline(CycleCount cycleCount)
		{
			OfflineCycleCount retVal = ConvertCycleCountToOffline(cycleCount);
			lock (locker)
			{
				BaseConn.Insert(retVal);
				return (from x in BaseConn.Query<OfflineCycleCount>(
					"select * from offlinecyclecount order by rowid desc limit 1 "
				) select x).First();
			}
		}

		/// <summary>
		/// Saves a claimed cycle count location in the 'Offline' tables.
		/// 'Online' cyclecountid and cyclecountlocationid
		/// </summary>
		public static int SaveClaimedCycleCountLocation(CycleCountLocation cycleCountLocation)
		{
			// ConvertCycleCountLocationToOffline also adds the default-location item masters to
			// cycleCountLocation.Items and records their ids in ItemMasterIds, so Items has
			// already grown by the time this method continues.
			OfflineCycleCountLocation ccLocation = ConvertCycleCountLocationToOffline(cycleCountLocation);
			ccLocation.CompanyId = App.Settings.lastcompanyid;
			lock (locker)
			{
				// Reads back the newest offlinecyclecountlocation row by rowid to get the
				// generated offline location id, which is needed to link the item master rows
				// inserted below.
				BaseConn.Insert(ccLocation);
				OfflineCycleCountLocation retVal = (from x in BaseConn.Query<OfflineCycleCountLocation>(
					"select * from offlinecyclecountlocation order by rowid desc limit 1 "
				) select x).First();

				List<Core.Data.ItemMaster> betaItemLocs = ItemMasterWarehouseDataAccess.GetItemMastersFromDefaultLocation(cycleCountLocation.Location.Id);
				List<Core.Rest.ItemMaster> defaultItems = new List<Core.Rest.ItemMaster>();
				foreach (Core.Data.ItemMaster defaultItemLoc in betaItemLocs)
				{
					defaultItems.Add(ConvertBetaItemMasterToRestItemMaster(defaultItemLoc));
				}

				if (cycleCountLocation.Items != null)
				{
					// The items added during conversion are already in Items, so this filter
					// removes every default item again and no IMasterId gets added twice.
					defaultItems.RemoveAll(x => cycleCountLocation.Items.Exists(y => y.IMasterId == x.IMasterId));//only add remaining items
					DeleteOfflineItemsForCycleCountLocation(cycleCountLocation.CycleCountLocationId, cycleCountLocation.CycleCountId, retVal.OfflineCycleCountId, retVal.offlinecyclecountlocationid);//technically not needed since row is new
					cycleCountLocation.Items.AddRange(defaultItems);
					// One offlineitemmaster row is written per item, tagged with both online and
					// offline ids. When Items is null, no item rows are written and only the
					// location row exists.
					foreach (var itemMaster in cycleCountLocation.Items)
					{
						OfflineItemMaster dataItem = ConvertItemMasterToOffline(itemMaster, cycleCountLocation.CycleCountId, cycleCountLocation.CycleCountLocationId, retVal.offlinecyclecountlocationid, retVal.OfflineCycleCountId);
						BaseConn.Insert(dataItem);
					}
				}
				// Returns the offline location id, not the whole row, so callers refer to the
				// location by that generated id.
				return retVal.offlinecyclecountlocationid;
			}
		}

		/// <summary>
		/// Converts an Inventory Item thats been counted to an offline Cycle Count Item Count
		/// </summary>
		/// <returns>The inventory item to offline cycle item count.</returns>
		/// <param name="invItem">Inventory item.</param>
		static OfflineCycleCountItemCount ConvertInventoryItemToOfflineCycleItemCount(InventoryItemNewRest invItem)
		{
			// Only the counted fields are copied. OfflineStockAdjustementId and CompanyId are left
			// unset here and are filled in by SaveOfflineInventoryItem before the insert.
			OfflineCycleCountItemCount retVal = new OfflineCycleCountItemCount()
			{
				LotNumber = invItem.lotNumber,
				ExpirationDate = invItem.expirationDate,
				Serial = invItem.serialNumber,
				LocationId = invItem.locationId,
				LocationName = invItem.locationName,
				Found = invItem.found,
				Damaged = invItem.damaged,
			};
			return retVal;
		}

		static InventoryItemNewRest ConvertOfflineInventoryItemToRest(OfflineCycleCountItemCount offlineCCItem)
		{
			// Found and Damaged are narrowed with an explicit int cast to fit the int fields of
			// the rest model.
			InventoryItemNewRest retVal = new InventoryItemNewRest()
			{
				locationId = offlineCCItem.LocationId,
				locationName = offlineCCItem.LocationName,
				found = (int)offlineCCItem.Found,
				damaged = (int)offlineCCItem.Damaged,
				serialNumber = offlineCCItem.Serial,
				lotNumber = offlineCCItem.LotNumber,
				expirationDate = offlineCCItem.ExpirationDate
			};
			return retVal;
		}

		/// <summary>
		/// Saves one counted inventory line under the given offline stock adjustment, tagged with
		/// the current company so GetInventoryItemsRest can find it again.
		/// </summary>
		public static void SaveOfflineInventoryItem(InventoryItemNewRest inventoryItem, int offlineStockAdjustmentId)
		{
			lock (locker)
			{
				OfflineCycleCountItemCount offlineInvItem = ConvertInventoryItemToOfflineCycleItemCount(inventoryItem);
				offlineInvItem.OfflineStockAdjustementId = offlineStockAdjustmentId;
				offlineInvItem.CompanyId = App.Settings.lastcompanyid;

				BaseConn.Insert(offlineInvItem);
			}
		}

		static OfflineStockAdjustment ConvertStockAdjustmentOffline(StockAdjustment stockAdjustment)
		{
			// Copies only the header fields. Inventory lines are stored separately by
			// SaveStockAdjustmentOffline, and CompanyId is set by the caller.
			OfflineStockAdjustment retVal = new OfflineStockAdjustment()
			{
				IMasterId = stockAdjustment.itemId,
				IMasterSku = stockAdjustment.itemSku,
				WarehouseId = stockAdjustment.warehouseId,
				WarehouseName = stockAdjustment.warehouseName,
				ClientId = stockAdjustment.clientId,
				ClientName = stockAdjustment.clientName,
				Note = stockAdjustment.note,
			};
			return retVal;
		}

		static StockAdjustment ConvertOfflineStockAdjustmentToRest(OfflineStockAdjustment offlineStockAdjustment)
		{
			StockAdjustment retVal = new StockAdjustment()
			{
				itemId = offlineStockAdjustment.IMasterId,
				itemSku = offlineStockAdjustment.IMasterSku,
				warehouseId = offlineStockAdjustment.WarehouseId,
				warehouseName = offlineStockAdjustment.WarehouseName,
				clientId = offlineStockAdjustment.ClientId,
				clientName = offlineStockAdjustment.ClientName,
				note = offlineStockAdjustment.Note
			};
			return retVal;
		}

		/// <summary>
		/// Loads the inventory lines stored for one offline stock adjustment in the current company
		/// and converts each one to the rest model. Returns an empty list when none exist.
		/// </summary>
		public static List<InventoryItemNewRest> GetInventoryItemsRest(int offlineStockAdjustmentId)
		{
			List<InventoryItemNewRest> retVal = new List<InventoryItemNewRest>();
			lock (locker)
			{
				List<OfflineCycleCountItemCount> rows = BaseConn.Query<OfflineCycleCountItemCount>(
					"select * from offlinecyclecountitemcount where OfflineStockAdjustementId = ? and CompanyId = ?",
					offlineStockAdjustmentId,
					App.Settings.lastcompanyid
				);
				foreach (OfflineCycleCountItemCount offlineCCItem in rows)
				{
					retVal.Add(ConvertOfflineInventoryItemToRest(offlineCCItem));
				}
			}
			return retVal;
		}

		/// <summary>
		/// Rebuilds every offline stock adjustment for the current company with its lines. The
		/// offline id is copied onto the rest object so the caller can pass it to
		/// DeleteStockAdjustmentById later.
		/// </summary>
		public static List<StockAdjustment> GetStockAdjustments()
		{
			List<StockAdjustment> retVal = new List<StockAdjustment>();
			lock (locker)
			{
				List<OfflineStockAdjustment> rows = BaseConn.Query<OfflineStockAdjustment>(
					"select * from offlinestockadjustment where CompanyId = ?", App.Settings.lastcompanyid
				);
				foreach (OfflineStockAdjustment offlineStockAdjustment in rows)
				{
					StockAdjustment stockAdjustment = ConvertOfflineStockAdjustmentToRest(offlineStockAdjustment);
					stockAdjustment.offlinestockadjustmentid = offlineStockAdjustment.offlinestockadjustmentid;
					// This nested call takes the same lock again on the same thread, which a C#
					// lock allows, so it does not block.
					stockAdjustment.inventory = GetInventoryItemsRest(offlineStockAdjustment.offlinestockadjustmentid);
					retVal.Add(stockAdjustment);
				}
			}
			return retVal;
		}

		public static void SaveStockAdjustmentOffline(StockAdjustment stockAdjustment)
		{
			// Saves the header, reads back its generated id through the newest rowid, and then
			// saves each inventory line under that id. stockAdjustment.inventory must not be null,
			// or the loop throws.
			OfflineStockAdjustment offlineStockAdjustment = ConvertStockAdjustmentOffline(stockAdjustment);
			offlineStockAdjustment.CompanyId = App.Settings.lastcompanyid;
			lock (locker)
			{
				BaseConn.Insert(offlineStockAdjustment);
				// Only offlinestockadjustmentid is selected, so the returned object has just that
				// field filled in.
				OfflineStockAdjustment offlineSavedStockAdjustment = (from x in BaseConn.Query<OfflineStockAdjustment>(
					"select offlinestockadjustmentid from offlinestockadjustment order by rowid desc limit 1 "
				) select x).First();

				foreach (InventoryItemNewRest invItem in stockAdjustment.inventory)
				{
					SaveOfflineInventoryItem(invItem, offlineSavedStockAdjustment.offlinestockadjustmentid);
				}

			}
		}

		/// <summary>
		/// Deletes a claimed cycle count's header, locations and item masters. A non-zero
		/// cycleCountId selects the online id, otherwise offlineCycleCountId is used. Example: (0,
		/// 4) deletes everything where the offline cycle count id is 4 in the current company.
		/// </summary>
		public static void DeleteClaimedCycleCountOfflineById(int cycleCountId, int offlineCycleCountId = 0)
		{
			string CycleCountIdQuery = (cycleCountId != 0) ? "CycleCountId = ?" : "offlinecyclecountid = ?";
			string OfflineLocationQuery = (cycleCountId != 0) ? "CycleCountId = ?" : "OfflineCycleCountId = ?";//intentional, documentation in ddl.txt
			int idValue = (cycleCountId != 0) ? cycleCountId : offlineCycleCountId;
			lock (locker)
			{
				// The same id value and company are bound to all three deletes, so they remove one
				// count's header and its dependent rows together under a single lock.
				BaseConn.Query<OfflineCycleCount>($"delete from offlinecyclecount where {CycleCountIdQuery} and CompanyId = ?", idValue, App.Settings.lastcompanyid);
				BaseConn.Query<OfflineCycleCountLocation>($"delete from offlinecyclecountlocation where {OfflineLocationQuery} and CompanyId = ?", idValue, App.Settings.lastcompanyid);
				BaseConn.Query<OfflineItemMaster>($"delete from offlineitemmaster where {OfflineLocationQuery} and CompanyId = ?", idValue, App.Settings.lastcompanyid);
			}
		}

		/// <summary>
		/// Removes one location and its item masters. When no location rows remain for the count,
		/// it then either deletes the count header or marks it completed, and clears the count's
		/// leftover item masters. Each online id is used when non-zero, otherwise its offline
		/// counterpart.
		/// </summary>
		public static void DeleteClaimedCycleCountLocationOfflineById(int cycleCountId, int cycleCountLocationId, int offlineCycleCountId = 0, int offlineCycleCountLocationId = 0)
		{
			string OfflineLocationQuery = (cycleCountLocationId != 0) ? "CycleCountLocationId = ?" : "offlinecyclecountlocationid = ?";
			string OfflineCcLocationQuery = (cycleCountId != 0) ? "CycleCountId = ?" : "offlinecyclecountid = ?";
			string OfflineCcDraftLocationQuery = (cycleCountId != 0) ? "CycleCountId = ?" : "OfflineCycleCountId = ?";// intentional, documentation in ddl.txt
			string OfflineCcLocationQueryDraft = (cycleCountLocationId != 0) ? "CycleCountLocationId = ?" : "OfflineCycleCountLocationId = ?";// intentional, documentation in ddl.txt
			int ccIdValue = (cycleCountId != 0) ? cycleCountId : offlineCycleCountId;
			int cclIdValue = (cycleCountLocationId != 0) ? cycleCountLocationId : offlineCycleCountLocationId;

			lock (locker)
			{
				BaseConn.Query<OfflineCycleCountLocation>($"delete from offlinecyclecountlocation where {OfflineCcDraftLocationQuery} and {OfflineLocationQuery} and CompanyId = ?", ccIdValue, cclIdValue, App.Settings.lastcompanyid);
				BaseConn.Query<OfflineItemMaster>($"delete from offlineitemmaster where {OfflineCcDraftLocationQuery} and {OfflineCcLocationQueryDraft} and CompanyId = ?", ccIdValue, cclIdValue, App.Settings.lastcompanyid);
				// This check runs after the location delete, so it sees whether the removed
				// location was the last one stored for the count.
				if (!AreCycleCountLocationsSavedOffline(cycleCountId, offlineCycleCountId))
				{
					// GetOfflineCycleCount uses First, so this throws InvalidOperationException if
					// the count header row is missing.
					OfflineCycleCount offCycleCount = GetOfflineCycleCount(cycleCountId, offlineCycleCountId);
					List<CycleCountLocationCount> completedLocations = GetCompletedLocationsByOfflineCycleCountId(offlineCycleCountId);
					// Both sides of the condition need completedLocations.Count == 0, so the
					// header is deleted whenever no final counts exist, whatever MadeOffline is.
					// Example: MadeOffline true with 0 completed rows deletes it, and MadeOffline
					// false with 0 completed rows deletes it too.
					if (offCycleCount.MadeOffline && completedLocations.Count == 0 || !offCycleCount.MadeOffline && completedLocations.Count == 0)
					{
						BaseConn.Query<OfflineCycleCount>($"delete from offlinecyclecount where {OfflineCcLocationQuery} and CompanyId = ?", ccIdValue, App.Settings.lastcompanyid);
					}
					else if (!offCycleCount.MadeOffline && completedLocations.Count > 0)//if count not made completely offline and some locations are completed
					{
						// Keeps the header of a server-side count that has finished locations and
						// sets Completed, so the completed-count queries in this class pick it up.
						BaseConn.Query<OfflineCycleCount>($"update offlinecyclecount set Completed = true where {OfflineCcLocationQuery} and CompanyId = ?", ccIdValue, App.Settings.lastcompanyid);
					}
					//need to delete any saved draft offline item masters for the removed location.
					BaseConn.Query<OfflineItemMaster>($"delete from offlineitemmaster where {OfflineCcDraftLocationQuery} and CompanyId = ?", ccIdValue, App.Settings.lastcompanyid);//no need to delete off CycleCountLocationId here bc it's a location row, not a draft count
				}
			}
		}

		/// <summary>
		/// Removes an offline stock adjustment header and its inventory lines. Ids of zero or less
		/// are ignored and nothing is deleted.
		/// </summary>
		public static void DeleteStockAdjustmentById(int said)
		{
			lock (locker)
			{
				if (said > 0)
				{
					BaseConn.Query<OfflineStockAdjustment>("delete from offlinestockadjustment where offlinestockadjustmentid = ? and CompanyId = ?", said, App.Settings.lastcompanyid);
					BaseConn.Query<OfflineCycleCountItemCount>("delete from offlinecyclecountitemcount where offlinestockadjustmentid = ? and CompanyId = ?", said, App.Settings.lastcompanyid);

				}

			}
		}

		/// <summary>
		/// Unlike the other lookups here, this one prefers the offline ids: each offline id is used
		/// when non-zero, otherwise the online id. Example: (cclid 20, ccid 5, offCcId 0,
		/// offCcLocation 7) deletes rows where OfflineCycleCountLocationId = 7 and CycleCountId =
		/// 5.
		/// </summary>
		public static void DeleteOfflineItemsForCycleCountLocation(int cclid, int ccid, int offCcId = 0, int offCcLocation = 0)
		{
			string OfflineLocationQuery = (offCcLocation == 0) ? "CycleCountLocationId = ?" : "OfflineCycleCountLocationId = ?";
			string OfflineCcQuery = (offCcId == 0) ? "CycleCountId = ?" : "OfflineCycleCountId = ?";
			int locationIdValue = (offCcLocation == 0) ? cclid : offCcLocation;
			int ccIdValue = (offCcId == 0) ? ccid : offCcId;
			lock (locker)
			{
				BaseConn.Query<OfflineCycleCountItemCount>($"delete from offlineitemmaster where {OfflineLocationQuery} and {OfflineCcQuery} and CompanyId = ?", locationIdValue, ccIdValue, App.Settings.lastcompanyid);
			}
		}

		/// <summary>
		/// Clears the offline cycle count headers, locations, counted item rows and item masters
		/// for the current company. Rows of other companies stay.
		/// </summary>
		public static void DeleteAllOfflineCycleCounts()
		{
			lock (locker)
			{
				BaseConn.Query<OfflineCycleCount>("delete from offlinecyclecount where CompanyId = ?", App.Settings.lastcompanyid);
				BaseConn.Query<OfflineCycleCountLocation>("delete from offlinecyclecountlocation where CompanyId = ?", App.Settings.lastcompanyid);
				BaseConn.Query<OfflineCycleCountLocation>("delete from offlinecyclecountitemcount where CompanyId = ?", App.Settings.lastcompanyid);
				BaseConn.Query<OfflineItemMaster>("delete from offlineitemmaster where CompanyId = ?", App.Settings.lastcompanyid);
			}
		}

		/// <summary>
		/// Returns true when at least one offlinecyclecount row matches the online id, or the
		/// offline id when cycleCountId is 0.
		/// </summary>
		public static bool IsCycleCountSavedOffline(int cycleCountId, int offCcId = 0)
		{
			List<OfflineCycleCount> rows = new List<OfflineCycleCount>();
			string query = (cycleCountId != 0) ? "CycleCountId = ?" : "offlinecyclecountid = ?";
			int idValue = (cycleCountId != 0) ? cycleCountId : offCcId;
			lock (locker)
			{
				rows = BaseConn.Query<OfflineCycleCount>(
					"select * from offlinecyclecount where " + query, idValue
				);
			}
			if (rows != null && rows.Count > 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true when at least one location row for the current company matches the online
		/// location id, or the offline location id when that is 0.
		/// </summary>
		public static bool IsCycleCountLocationSavedOffline(int cycleCountLocationId, int offCclId = 0)
		{
			List<OfflineCycleCountLocation> rows = new List<OfflineCycleCountLocation>();
			string query = (cycleCountLocationId != 0) ? "CycleCountLocationId = ?" : "offlinecyclecountlocationid = ?";
			int idValue = (cycleCountLocationId != 0) ? cycleCountLocationId : offCclId;
			lock (locker)
			{
				rows = BaseConn.Query<OfflineCycleCountLocation>(
					$"select * from offlinecyclecountlocation where {query} and CompanyId = ?", idValue, App.Settings.lastcompanyid
				);
			}
			if (rows != null && rows.Count > 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true only when exactly one uncompleted location row is left for the count. Zero
		/// or two or more uncompleted rows both give false. Example: 3 locations with 2 completed
		/// gives true.
		/// </summary>
		public static bool LastLocationInCycleCount(int cycleCountId, int offlineCycleCountId = 0)
		{
			List<OfflineCycleCountLocation> rows = new List<OfflineCycleCountLocation>();
			string query = (cycleCountId != 0) ? "CycleCountId = ?" : "OfflineCycleCountId = ?";
			int idValue = (cycleCountId != 0) ? cycleCountId : offlineCycleCountId;
			lock (locker)
			{
				rows = BaseConn.Query<OfflineCycleCountLocation>(
					$"select * from offlinecyclecountlocation where {query} and CompanyId = ? and Completed = 0", idValue, App.Settings.lastcompanyid
				);
			}
			if (rows != null && rows.Count == 1)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true when any location row, completed or not, is still stored for the count in
		/// the current company. DeleteClaimedCycleCountLocationOfflineById uses this to decide
		/// whether the count header needs handling.
		/// </summary>
		public static bool AreCycleCountLocationsSavedOffline(int cycleCountId, int offlineCycleCountId = 0)
		{
			List<OfflineCycleCountLocation> rows = new List<OfflineCycleCountLocation>();
			string query = (cycleCountId != 0) ? "CycleCountId = ?" : "OfflineCycleCountId = ?";
			int idValue = (cycleCountId != 0) ? cycleCountId : offlineCycleCountId;
			lock (locker)
			{
				rows = BaseConn.Query<OfflineCycleCountLocation>(
					$"select * from offlinecyclecountlocation where {query} and CompanyId = ?", idValue, App.Settings.lastcompanyid
				);
			}
			if (rows != null && rows.Count > 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gets all cycle counts saved offline for the logged in warehouse and company.
		/// </summary>
		/// <returns>The offline cycle counts.</returns>
		public static List<CycleCount> GetOfflineCycleCounts(bool getNewOfflineCycleCounts = false)
		{
			// Returns the current company's offline cycle counts in the user's warehouse,
			// converted to the rest model.
			List<OfflineCycleCount> rows = new List<OfflineCycleCount>();
			List<CycleCount> retVal = new List<CycleCount>();
			// By default MadeOffline may be 0 or 1, which matches every stored flag value. With
			// getNewOfflineCycleCounts set, only counts created while offline (MadeOffline = 1)
			// are returned.
			string madeOfflineQuery = (!getNewOfflineCycleCounts) ? "and (MadeOffline = 0 or MadeOffline = 1)" : "and MadeOffline = 1";
			lock (locker)
			{
				try
				{
					rows = BaseConn.Query<OfflineCycleCount>("select * from offlinecyclecount where CompanyId = ? " +
						$"and WarehouseId = ? {madeOfflineQuery}", App.Settings.lastcompanyid, App.LoggedInUser.whid);
				}
				catch (Exception e)
				{
					// A failed query is caught and its message is only read into a local, so rows
					// stays the empty list and the method returns no counts instead of throwing.
					string m = e.Message;
				}
			}
			if (rows != null)
			{
				foreach (OfflineCycleCount offlineCycleCount in rows)
				{
					CycleCount cycleCount = ConvertOfflineToCycleCount(offlineCycleCount);
					retVal.Add(cycleCount);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Returns the one header that matches the online id, or the offline id when cycleCountId
		/// is 0. First throws InvalidOperationException when nothing matches.
		/// </summary>
		public static OfflineCycleCount GetOfflineCycleCount(int cycleCountId, int offlineCycleCountId = 0)
		{
			string query = (cycleCountId != 0) ? "CycleCountId = ?" : "offlinecyclecountid = ?";
			int idValue = (cycleCountId != 0) ? cycleCountId : offlineCycleCountId;
			lock (locker)
			{
				return BaseConn.Query<OfflineCycleCount>($"select * from offlinecyclecount where {query} and CompanyId = ?", idValue, App.Settings.lastcompanyid).First();
			}
		}

		public static void UpdateOfflineCycleCount(OfflineCycleCount cc)
		{
			lock (locker)
			{
				BaseConn.Update(cc);
			}
		}

		/// <summary>
		/// Updates only the notify email column of one header, which is found by its offline id
		/// within the current company.
		/// </summary>
		public static void UpdateNotifyEmail(string email, int offlineCycleCountId)
		{
			lock (locker)
			{
				BaseConn.Query<OfflineCycleCount>("update offlinecyclecount set NotifyEmail = ? where offlinecyclecountid = ? and CompanyId = ?", email, offlineCycleCountId, App.Settings.lastcompanyid);
			}
		}

		public static List<CycleCountLocation> GetOfflineCycleCountLocations(int cycleCountId = 0, int offlineCycleCountId = 0, bool includeCompleted = false,
		                                                                     bool onlyCompleted = false)
		{
			// onlyCompleted implies includeCompleted, so asking only for completed locations never
			// falls back to the uncompleted-only filter.
			if (onlyCompleted)
				includeCompleted = true;

			List<OfflineCycleCountLocation> rows = new List<OfflineCycleCountLocation>();
			List<CycleCountLocation> retVal = new List<CycleCountLocation>();
			// The interpolated {1} and {0} become the literal digits. The resulting filters are
			// "Completed = 1" for onlyCompleted, "Completed = 1 or 0" for includeCompleted, and
			// "Completed = 0" otherwise.
			string completedQuery = (onlyCompleted) ? $"Completed = {1}" : $"(Completed = {1} or Completed = {0})";
			string finalQuery = (includeCompleted) ? completedQuery : $"Completed = {0}";
			lock (locker)
			{
				// A positive online id takes precedence. An offline id is used only when the
				// online id is 0. When neither is positive, all locations of the company are
				// returned. GROUP BY keeps one row per location id.
				if (cycleCountId > 0)
				{
					rows = BaseConn.Query<OfflineCycleCountLocation>("select * from offlinecyclecountlocation where CycleCountId = ? " +
						$"and CompanyId = ? and {finalQuery} group by CycleCountLocationId order by CycleCountLocationId", cycleCountId, App.Settings.lastcompanyid);
				}
				else if (cycleCountId == 0 && offlineCycleCountId > 0)
				{
					rows = BaseConn.Query<OfflineCycleCountLocation>("select * from offlinecyclecountlocation where OfflineCycleCountId = ? " +
						$"and CompanyId = ? and {finalQuery} group by offlinecyclecountlocationid order by offlinecyclecountlocationid", offlineCycleCountId, App.Settings.lastcompanyid);
				}
				else
				{
					rows = BaseConn.Query<OfflineCycleCountLocation>($"select * from offlinecyclecountlocation where {finalQuery} and CompanyId = ? " +
						"group by offlinecyclecountlocationid order by offlinecyclecountlocationid", App.Settings.lastcompanyid);
				}
			}
			if (rows != null)
			{
				foreach (OfflineCycleCountLocation offlineCycleCountLocation in rows)
				{
					CycleCountLocation cycleCountLocation = ConvertOfflineToCycleCountLocation(offlineCycleCountLocation);
					retVal.Add(cycleCountLocation);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Finds one location row using each online id when non-zero, otherwise its offline
		/// counterpart. First throws InvalidOperationException when nothing matches.
		/// </summary>
		public static OfflineCycleCountLocation GetOfflineCycleCountLocation(int cycleCountLocationId, int ccid, int offCclocationId = 0, int offCcId = 0)
		{
			OfflineCycleCountLocation retVal = null;
			string queryLocId = (cycleCountLocationId != 0) ? "CycleCountLocationId = ?" : "offlinecyclecountlocationid = ?";
			string queryCcId = (ccid != 0) ? "CycleCountId = ?" : "OfflineCycleCountId = ?";
			int locationIdValue = (cycleCountLocationId != 0) ? cycleCountLocationId : offCclocationId;
			int ccIdValue = (ccid != 0) ? ccid : offCcId;
			lock (locker)
			{
				retVal = BaseConn.Query<OfflineCycleCountLocation>($"select * from offlinecyclecountlocation where {queryLocId} and {queryCcId} and CompanyId = ?", locationIdValue, ccIdValue, App.Settings.lastcompanyid).First();
			}
			return retVal;
		}

		/// <summary>
		/// Updates an offline cycle count location and deletes and/or adds any needed offlineitemmasters
		/// </summary>
		/// <param name="OfflineCycleCountLocation"></param>
		/// <param name="List<ItemMaster>"></param>
		public static void UpdateOfflineCycleCountLocation(OfflineCycleCountLocation ccl, List<Core.Rest.ItemMaster> items)
		{
			// Rewrites the location row, then replaces its item masters: the old rows are deleted
			// and one row is inserted per given item. A null list leaves the location with no item
			// master rows.
			lock (locker)
			{
				BaseConn.Update(ccl);
				DeleteOfflineItemsForCycleCountLocation(ccl.CycleCountLocationId, ccl.CycleCountId, ccl.OfflineCycleCountId, ccl.offlinecyclecountlocationid);
				if (items != null)
				{
					foreach (var itemMaster in items)
					{
						OfflineItemMaster dataItem = ConvertItemMasterToOffline(itemMaster, ccl.CycleCountId, ccl.CycleCountLocationId, ccl.offlinecyclecountlocationid, ccl.OfflineCycleCountId);
						BaseConn.Insert(dataItem);
					}
				}
			}
		}

		public static List<OfflineItemMaster> GetOfflineItemMastersByLocationId(int cycleCountLocationId, int offlineCycleCountLocationId = 0)
		{
			List<OfflineItemMaster> retVal = new List<OfflineItemMaster>();
			// Uses the online location id only when it is positive, otherwise the offline location
			// id.
			string query = (cycleCountLocationId > 0) ? "CycleCountLocationId = ?" : "OfflineCycleCountLocationId = ?";
			int idValue = (cycleCountLocationId > 0) ? cycleCountLocationId : offlineCycleCountLocationId;
			lock (locker)
			{
				retVal = BaseConn.Query<OfflineItemMaster>($"select * from offlineitemmaster where {query} and CompanyId = ?", idValue, App.Settings.lastcompanyid);
			}
			return retVal;
		}

		/// <summary>
		/// Fills the given object, or a new one when none is passed, so a caller can overwrite an
		/// existing row in place. Company and Warehouse must be non-null. Missing users are stored
		/// as id 0 with an empty name.
		/// </summary>
		public static OfflineCycleCount ConvertCycleCountToOffline(CycleCount cycleCount, OfflineCycleCount offlineCycleCount = null)
		{
			if (offlineCycleCount == null)
			{
				offlineCycleCount = new OfflineCycleCount();
			}
			offlineCycleCount.CycleCountId = cycleCount.CycleCountId;
			offlineCycleCount.CompanyId = cycleCount.Company.CompanyId;
			offlineCycleCount.WarehouseId = cycleCount.Warehouse.WarehouseId;
			offlineCycleCount.WarehouseName = cycleCount.Warehouse.WarehouseName;
			offlineCycleCount.UserId = (cycleCount.User != null) ? cycleCount.User.UserId : 0;
			offlineCycleCount.UserName = (cycleCount.User != null) ? cycleCount.User.UserName : "";
			offlineCycleCount.CounterUserId = (cycleCount.Counter != null) ? cycleCount.Counter.UserId : 0;
			offlineCycleCount.CounterUserName = (cycleCount.Counter != null) ? cycleCount.Counter.UserName : "";
			offlineCycleCount.Claimed = cycleCount.Claimed;
			offlineCycleCount.ClaimerUserId = (cycleCount.Claimer != null) ? cycleCount.Claimer.UserId : 0;
			offlineCycleCount.ClaimerUserName = (cycleCount.Claimer != null) ? cycleCount.Claimer.UserName : "";
			offlineCycleCount.DateStarted = cycleCount.DateStarted;
			offlineCycleCount.InProgress = cycleCount.InProgress;
			offlineCycleCount.Completed = cycleCount.Completed;
			offlineCycleCount.CompletedByUserId = (cycleCount.CompletedBy != null) ? cycleCount.CompletedBy.UserId : 0;
			offlineCycleCount.CompletedByUserName = (cycleCount.CompletedBy != null) ? cycleCount.CompletedBy.UserName : "";
			offlineCycleCount.CompletedDate = cycleCount.CompletedDate;
			offlineCycleCount.Approved = cycleCount.Approved;
			offlineCycleCount.ApprovedByUserId = (cycleCount.ApprovedBy != null) ? cycleCount.ApprovedBy.UserId : 0;
			offlineCycleCount.ApprovedByUserName = (cycleCount.ApprovedBy != null) ? cycleCount.ApprovedBy.UserName : "";
			offlineCycleCount.ApprovedDate = cycleCount.ApprovedDate;
			offlineCycleCount.Accuracy = cycleCount.Accuracy;
			offlineCycleCount.LocationCount = cycleCount.LocationCount;
			offlineCycleCount.CompletedLocationCount = cycleCount.CompletedLocationCount;
			offlineCycleCount.ColorIndex = cycleCount.ColorIndex;
			offlineCycleCount.MadeOffline = cycleCount.MadeOffline;

			return offlineCycleCount;
		}

		/// <summary>
		/// Converts an offline version of cycle count to the web portal version (rest version) of the cycle count model we are consolodating
		/// to a V1 model in the hybrid sqlite local db.
		/// </summary>
		/// <returns>web portal version (rest version) of the cycle count model</returns>
		/// <param name="CycleCount.Cs">Cycle count cs.</param>
		public static CycleCount ConvertOfflineToCycleCount(OfflineCycleCount offlineCycleCount)
		{
			// Builds new mini objects for every user field even when the stored id is 0. A user
			// that was null when saved therefore comes back as a UserMini with id 0 and an empty
			// name, not as null.
			CycleCount retVal = new CycleCount();
			CompanyMini miniCompany = new CompanyMini()
			{
				CompanyId = offlineCycleCount.CompanyId
			};

			WarehouseMini miniWarehouse = new WarehouseMini()
			{
				WarehouseId = offlineCycleCount.WarehouseId,
				WarehouseName = offlineCycleCount.WarehouseName
			};

			UserMini miniUser = new UserMini()
			{
				UserId = offlineCycleCount.UserId,
				UserName = offlineCycleCount.UserName
			};

			UserMini miniCounter = new UserMini()
			{
				UserId = offlineCycleCount.CounterUserId,
				UserName = offlineCycleCount.CounterUserName
			};

			UserMini miniClaimer = new UserMini()
			{
				UserId = offlineCycleCount.ClaimerUserId,
				UserName = offlineCycleCount.ClaimerUserName
			};

			UserMini miniDoneBy = new UserMini()
			{
				UserId = offlineCycleCount.CompletedByUserId,
				UserName = offlineCycleCount.CompletedByUserName
			};

			UserMini miniApprovedBy = new UserMini()
			{
				UserId = offlineCycleCount.ApprovedByUserId,
				UserName = offlineCycleCount.ApprovedByUserName
			};
			retVal.CycleCountId = offlineCycleCount.CycleCountId;
			retVal.Company = miniCompany;
			retVal.Warehouse = miniWarehouse;
			retVal.User = miniUser;
			retVal.Counter = miniCounter;
			retVal.Claimed = offlineCycleCount.Claimed;
			retVal.Claimer = miniClaimer;
			retVal.DateStarted = offlineCycleCount.DateStarted;
			retVal.InProgress = offlineCycleCount.InProgress;
			retVal.Completed = offlineCycleCount.Completed;
			retVal.CompletedBy = miniDoneBy;
			retVal.CompletedDate = offlineCycleCount.CompletedDate;
			retVal.Approved = offlineCycleCount.Approved;
			retVal.ApprovedBy = miniApprovedBy;
			retVal.ApprovedDate = offlineCycleCount.ApprovedDate;
			retVal.Accuracy = offlineCycleCount.Accuracy;
			retVal.LocationCount = offlineCycleCount.LocationCount;
			retVal.CompletedLocationCount = offlineCycleCount.CompletedLocationCount;
			retVal.ColorIndex = offlineCycleCount.ColorIndex;
			retVal.MadeOffline = offlineCycleCount.MadeOffline;
			// Carries the locally generated id onto the rest model so later calls can address
			// counts that have no server id.
			retVal.OfflineCycleCountId = offlineCycleCount.offlinecyclecountid;
			return retVal;
		}

		/// <summary>
		/// Copies the ids and location onto the offline row and fills ItemMasterIds. This also
		/// mutates the passed location by appending the default-location items missing from its
		/// Items.
		/// </summary>
		public static OfflineCycleCountLocation ConvertCycleCountLocationToOffline(CycleCountLocation cycleCountLocation, OfflineCycleCountLocation offlineCycleCountLocation = null)
		{
			if (offlineCycleCountLocation == null)
			{
				offlineCycleCountLocation = new OfflineCycleCountLocation();
			}
			offlineCycleCountLocation.CycleCountLocationId = cycleCountLocation.CycleCountLocationId;
			offlineCycleCountLocation.CycleCountId = cycleCountLocation.CycleCountId;
			offlineCycleCountLocation.Completed = cycleCountLocation.Completed;
			offlineCycleCountLocation.LocationId = cycleCountLocation.Location.Id;
			offlineCycleCountLocation.LocationName = cycleCountLocation.Location.Name;
			offlineCycleCountLocation.OfflineCycleCountId = cycleCountLocation.OfflineCycleCountId;

			// Loads the item masters whose default location is this location, so items expected
			// there are counted even when the server list omitted them.
			List<Core.Data.ItemMaster> betaItemLocs = ItemMasterWarehouseDataAccess.GetItemMastersFromDefaultLocation(offlineCycleCountLocation.LocationId);
			List<Core.Rest.ItemMaster> defaultItems = new List<Core.Rest.ItemMaster>();
			foreach (Core.Data.ItemMaster defaultItemLoc in betaItemLocs)
			{
				defaultItems.Add(ConvertBetaItemMasterToRestItemMaster(defaultItemLoc));
			}

			string itemMasterIds = "";
			if (cycleCountLocation.Items != null)
			{
				defaultItems.RemoveAll(x => cycleCountLocation.Items.Exists(y => y.IMasterId == x.IMasterId));//only add remaining items
				cycleCountLocation.Items.AddRange(defaultItems);
				foreach (var itemMaster in cycleCountLocation.Items)
				{
					// Builds a comma-separated list of ids. Example: items 12 and 34 give "12,34,"
					// and TrimEnd then leaves "12,34". When Items is null the value stays an empty
					// string.
					itemMasterIds = itemMasterIds + itemMaster.IMasterId.ToString() + ",";
				}
				itemMasterIds = itemMasterIds.TrimEnd(',');
			}

			offlineCycleCountLocation.ItemMasterIds = itemMasterIds;
			offlineCycleCountLocation.ColorIndex = cycleCountLocation.ColorIndex;

			return offlineCycleCountLocation;
		}

		/// <summary>
		/// Rebuilds the rest location and loads its item masters from offlineitemmaster through the
		/// online location id, or the offline id when the online one is not positive.
		/// </summary>
		public static CycleCountLocation ConvertOfflineToCycleCountLocation(OfflineCycleCountLocation offlineCycleCountLocation)
		{
			CycleCountLocation retVal = new CycleCountLocation();

			LocationMini miniLocation = new LocationMini()
			{
				Id = offlineCycleCountLocation.LocationId,
				Name = offlineCycleCountLocation.LocationName
			};

			retVal.CycleCountLocationId = offlineCycleCountLocation.CycleCountLocationId;
			retVal.CycleCountId = offlineCycleCountLocation.CycleCountId;
			retVal.Completed = offlineCycleCountLocation.Completed;
			retVal.Location = miniLocation;
			retVal.OfflineCycleCountId = offlineCycleCountLocation.OfflineCycleCountId;
			retVal.OfflineCycleCountLocationId = offlineCycleCountLocation.offlinecyclecountlocationid;

			List<OfflineItemMaster> offlineItemsMaster = GetOfflineItemMastersByLocationId(offlineCycleCountLocation.CycleCountLocationId, offlineCycleCountLocation.offlinecyclecountlocationid);
			List<Core.Rest.ItemMaster> itemMasters = new List<Core.Rest.ItemMaster>();
			if (offlineItemsMaster != null)
			{
				foreach (OfflineItemMaster offlineItemMaster in offlineItemsMaster)
				{
					itemMasters.Add(ConvertOfflineToItemMaster(offlineItemMaster));
				}
			}

			retVal.Items = itemMasters;
			retVal.ColorIndex = offlineCycleCountLocation.ColorIndex;

			return retVal;
		}

		public static Core.Rest.ItemMaster ConvertDataToRestItemMaster(ItemMaster dataItemMaster)
		{
			Core.Rest.ItemMaster retVal = new Core.Rest.ItemMaster()
			{
				IMasterId = dataItemMaster.imasterid,
				SKU = dataItemMaster.imastersku,
				Description = dataItemMaster.imasterdesc,
				UOM = dataItemMaster.imasteruom,
			};
			return retVal;
		}

		/// <summary>
		/// Converting ItemMaster RestApi Object to OfflineItemMaster readty for offline saving
		/// </summary>
		/// <returns>The item master to offline.</returns>
		/// <param name="itemMaster">ItemMaster RestApi Object</param>
		public static OfflineItemMaster ConvertItemMasterToOffline(Core.Rest.ItemMaster itemMaster, int cycleCountId, int cycleCountLocationId, int offlineCycleCountLocationId = 0, int offlineCycleCountId = 0)
		{
			// Tags the item with both online and offline ids and the current company, so it can be
			// found or deleted under either id set.
			OfflineItemMaster retVal = new OfflineItemMaster()
			{
				IMasterId = itemMaster.IMasterId,
				CycleCountId = cycleCountId,
				CycleCountLocationId = cycleCountLocationId,
				SKU = itemMaster.SKU,
				Description = itemMaster.Description,
				UOM = itemMaster.UOM,
				LotNumber = itemMaster.LotNumber,
				ExpirationDate = itemMaster.ExpirationDate,
				Serial = itemMaster.Serial,
				Expected = itemMaster.Expected,
				CompanyId = App.Settings.lastcompanyid,
				OfflineCycleCountLocationId = offlineCycleCountLocationId,
				OfflineCycleCountId = offlineCycleCountId
			};

			return retVal;
		}

		public static Core.Rest.ItemMaster ConvertOfflineToItemMaster(OfflineItemMaster offlineItemMaster)
		{
			Core.Rest.ItemMaster retVal = new Core.Rest.ItemMaster()
			{
				IMasterId = offlineItemMaster.IMasterId,
				SKU = offlineItemMaster.SKU,
				Description = offlineItemMaster.Description,
				UOM = offlineItemMaster.UOM,
				LotNumber = offlineItemMaster.LotNumber,
				ExpirationDate = offlineItemMaster.ExpirationDate,
				Serial = offlineItemMaster.Serial,
				Expected = offlineItemMaster.Expected
			};

			return retVal;
		}

		/// <summary>
		/// Builds a rest item with an empty lot, empty serial and zero expected quantity. Example:
		/// perishable = 1 sets ExpirationDate to DateTime.MinValue, and any other value leaves it
		/// null.
		/// </summary>
		public static Core.Rest.ItemMaster ConvertBetaItemMasterToRestItemMaster(Core.Data.ItemMaster betaItemMaster)
		{
			return new Core.Rest.ItemMaster()
			{
				IMasterId = betaItemMaster.imasterid,
				SKU = betaItemMaster.imastersku,
				Description = betaItemMaster.imasterdesc,
				UOM = betaItemMaster.imasteruom,
				LotNumber = "",
				ExpirationDate = (betaItemMaster.perishable == 1) ? System.DateTime.MinValue : (DateTime?)null,
				Serial = "",
				Expected = 0
			};
		}

		/// <summary>
		/// Gets the cycle count locations by identifier.
		/// </summary>
		/// <returns>The cycle count locations by identifier.</returns>
		/// <param name="cycleCountId">Cycle count identifier.</param>
		public static HashSet<int> GetCycleCountLocationsById(int cycleCountId)
		{
			// Returns the distinct online location ids that already have final counts by the
			// current user in the current company. The HashSet drops duplicates when a location
			// has several counted rows.
			lock (locker)
			{
				List<CycleCountLocationCount> rows = BaseConn.Query<CycleCountLocationCount>(
					"select cyclecountlocationid from cyclecountlocationcomplete where cyclecountid = ? and userid = ? and companyid = ? and draft = 0",
					cycleCountId,
					App.LoggedInUser.userid,
					App.Settings.lastcompanyid
				);
				HashSet<int> retVal = new HashSet<int>();
				foreach (CycleCountLocationCount ccLocCount in rows)
				{
					retVal.Add(ccLocCount.cyclecountlocationid);
				}
				return retVal;
			}
		}

		/// <summary>
		/// Gets the cycle count locations draft counts.
		/// </summary>
		/// <returns>The cycle count locations draft counts.</returns>
		/// <param name="cycleCountLocation">Cycle count location.</param>
		public static List<CycleCountLocationCount> GetCycleCountLocationsDraftCounts(CycleCountLocation cycleCountLocation)
		{
			// A positive online cycle count id means the drafts were saved under online ids.
			// Otherwise only the offline ids can match.
			if (cycleCountLocation.CycleCountId > 0)
			{
				return GetCycleCountLocationsDraftCountsByOnlineId(cycleCountLocation);
			}
			return GetCycleCountLocationsDraftCountsByOfflineId(cycleCountLocation);
		}

		public static List<CycleCountLocationCount> GetCycleCountLocationsDraftCountsByOfflineId(CycleCountLocation cycleCountLocation)
		{
			lock (locker)
			{
				return BaseConn.Query<CycleCountLocationCount>(
					"select * from cyclecountlocationcomplete where offlinecyclecountid = ? and offlinecyclecountlocationid = ? and companyid = ? and draft = 1",
					cycleCountLocation.OfflineCycleCountId,
					cycleCountLocation.OfflineCycleCountLocationId,
					App.Settings.lastcompanyid
				);
			}
		}

		public static List<CycleCountLocationCount> GetCycleCountLocationsDraftCountsTest(CycleCountLocation cycleCountLocation)
		{
			lock (locker)
			{
				// Matches drafts only when all four ids agree, so rows saved with any different
				// online or offline id are not returned.
				return BaseConn.Query<CycleCountLocationCount>(
					"select * from cyclecountlocationcomplete where offlinecyclecountid = ? and offlinecyclecountlocationid = ? and cyclecountid = ? and cyclecountlocationid = ? and companyid = ? and draft = 1",
					cycleCountLocation.OfflineCycleCountId,
					cycleCountLocation.OfflineCycleCountLocationId,
					cycleCountLocation.CycleCountId,
					cycleCountLocation.CycleCountLocationId,
					App.Settings.lastcompanyid
				);
			}
		}

		public static List<CycleCountLocationCount> GetCycleCountLocationsDraftCountsByOnlineId(CycleCountLocation cycleCountLocation)
		{
			lock (locker)
			{
				return BaseConn.Query<CycleCountLocationCount>(
					"select * from cyclecountlocationcomplete where cyclecountid = ? and cyclecountlocationid = ? and companyid = ? and draft = 1",
					cycleCountLocation.CycleCountId,
					cycleCountLocation.CycleCountLocationId,
					App.Settings.lastcompanyid
				);
			}
		}

		/// <summary>
		/// Removes the cycle count location counts by identifier.
		/// </summary>
		/// <param name="cycleCountId">Cycle count identifier.</param>
		/// <param name="cycleCountLocationId">Cycle count location identifier.</param>
		public static void RemoveCycleCountLocationCountsByIds(int cycleCountId, int cycleCountLocationId, int offlineCycleCountId = 0, int offlineCycleCountLocationId = 0)
		{
			// Each online id is used when non-zero, otherwise its offline counterpart. The delete
			// removes both draft and final rows of the current user for that location.
			string ccQuery = (cycleCountId != 0) ? "cyclecountid = ?" : "offlinecyclecountid = ?";
			string cclQuery = (cycleCountLocationId != 0) ? "cyclecountlocationid = ?" : "offlinecyclecountlocationid = ?";
			int ccIdValue = (cycleCountId != 0) ? cycleCountId : offlineCycleCountId;
			int cclIdValue = (cycleCountLocationId != 0) ? cycleCountLocationId : offlineCycleCountLocationId;
			lock (locker)
			{
				BaseConn.Execute($"delete from cyclecountlocationcomplete where {ccQuery} and {cclQuery} and userid = ? and companyid = ?", ccIdValue, cclIdValue, App.LoggedInUser.userid, App.Settings.lastcompanyid);
			}
		}

		/// <summary>
		/// Adds a cycle count location id to the database to designate that they have been removed offline so that the counts can be updated when submitted online
		/// </summary>
		/// <param name="cycleCountId"></param>
		/// <param name="cycleCountLocationId"></param>
		public static void AddRemoveCycleCountLocation(int cycleCountId, int cycleCountLocationId, int offlineCycleCountId, int offlineLocationId)
		{
			// Records the removed location with all four ids and the company, so
			// GetRemoveCycleCountLocations can report it later.
			lock (locker)
			{
				BaseConn.Insert(new OfflineRemovedCycleCountLocation()
				{
					cycleCountId = cycleCountId,
					cycleCountLocationId = cycleCountLocationId,
					offlineCycleCountId = offlineCycleCountId,
					offlineCycleCountLocationId = offlineLocationId,
					companyId = App.Settings.lastcompanyid
				});
			}
		}

		public static List<OfflineRemovedCycleCountLocation> GetRemoveCycleCountLocations()
		{
			List<OfflineRemovedCycleCountLocation> retVal = new List<OfflineRemovedCycleCountLocation>();
			lock (locker)
			{
				retVal = BaseConn.Query<OfflineRemovedCycleCountLocation>("select * from offlineremovedcyclecountlocation where companyId = ?", App.Settings.lastcompanyid);
			}
			return retVal;
		}

		public static void DeleteRemovedCycleCountLocations()
		{
			lock (locker)
			{
				// Clears every removal record of the current company at once.
				// DeleteRemovedCycleCountLocation removes a single record instead.
				BaseConn.Query<OfflineRemovedCycleCountLocation>("delete from offlineremovedcyclecountlocation where companyId = ?", App.Settings.lastcompanyid);
			}
		}

		public static void DeleteRemovedCycleCountLocation(OfflineRemovedCycleCountLocation removed)
		{
			lock (locker)
			{
				// Deletes only the record whose five stored values all match the given one.
				BaseConn.Execute("delete from offlineremovedcyclecountlocation where cycleCountId = ? and cycleCountLocationId = ? and offlineCycleCountId = ? and offlineCycleCountLocationId = ? and companyId = ?",
					removed.cycleCountId, removed.cycleCountLocationId, removed.offlineCycleCountId, removed.offlineCycleCountLocationId, removed.companyId);
			}
		}

		/// <summary>
		/// Receives the single locationid column from the query in GetCompletedLocations. Results
		/// are mapped to this property by name.
		/// </summary>
		class CycleCountCompletedLocationResult
		{
			public CycleCountCompletedLocationResult() { }
			public int locationid { get; set; }
		}

		public static List<int> GetCompletedLocations()
		{
			lock (locker)
			{
				try
				{
					// Joins on the online cycle count id when the header has one, otherwise on the
					// offline id, so counts made entirely offline are matched too. DISTINCT and
					// the locationid > 0 filter give each real location once.
					string sql = @"SELECT DISTINCT cclc.locationid
						FROM offlinecyclecount occ
						JOIN cyclecountlocationcomplete cclc
						  ON (
							   CASE
								 WHEN occ.cyclecountid > 0 THEN occ.cyclecountid
								 ELSE occ.offlinecyclecountid
							   END
							   =
							   CASE
								 WHEN occ.cyclecountid > 0 THEN cclc.cyclecountid
								 ELSE cclc.offlinecyclecountid
							   END
							 )
						WHERE occ.CompanyId   = ?
						  AND occ.WarehouseId = ?
						  AND occ.Completed   = 1
						  AND cclc.locationid IS NOT NULL
						  AND cclc.locationid > 0
						ORDER BY cclc.locationid
					";
	
					return BaseConn
						.Query<CycleCountLocationCountDataAccess.CycleCountCompletedLocationResult>(sql, App.Settings.lastcompanyid, App.LoggedInUser.whid)
						.Select(r => r.locationid)   // use int property
						.ToList();
				}
				catch (Exception e)
				{
					var msg = e.Message;
					// A failed query gives an empty list instead of an exception. The message is
					// only kept in a local.
					return new List<int>();
				}

			}
		}

		/// <summary>
		/// Returns the calculated stock adjusted cycle counts accounted for so that it can be used to show the remaining items in an offline stock adjustment
		/// </summary>
		/// <returns>The accounted stock for offline cycle counts.</returns>
		public static List<InvItem> GetAccountedStockForCompletedCycleCounts()
		{
			List<InvItem> rows = null;
			// Per count and item, stock is the total found minus the total damaged. For example,
			// rows found 10 and 4 with damaged 1 give 13. The group id is the online cycle count
			// id, or the offline id when NULLIF turns a 0 online id into null. These amounts are
			// then summed per item across the completed counts of the current company and
			// warehouse.
			string query = @"select
				  ss.imasterid,
				  sum(ss.stock) as stockquantity
				from offlinecyclecount occ
				join (
				  select
					COALESCE(NULLIF(cclc.cyclecountid,0), cclc.offlinecyclecountid) AS group_id,
					cclc.imasterid,
					coalesce(sum(cclc.found),0) - coalesce(sum(cclc.damaged),0) as stock
				  from cyclecountlocationcomplete cclc
				  where cclc.imasterid is not null
				  group by group_id, cclc.imasterid
				) ss
				  ON COALESCE(NULLIF(occ.cyclecountid,0), occ.offlinecyclecountid) = ss.group_id
				where occ.CompanyId = ? and occ.WarehouseId = ? and occ.Completed = 1
				group by ss.imasterid";
			lock (locker)
			{
				try
				{
					rows = BaseConn.Query<InvItem>(query,
						App.Settings.lastcompanyid,
						App.LoggedInUser.whid
					);
				}
				catch (Exception e)
				{
					var msg = e.Message;
				}
			}
			// Returns an empty list when the query failed and rows stayed null.
			return rows ?? new List<InvItem>();
		}
	}
}
