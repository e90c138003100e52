/*
 * Keeps an offline copy of transfer order receives in three tables: headers
 * (transferorderreceiveoffline), tags (tagoffline) and item lines
 * (transferorderitemreceiveoffline). All three are scoped by CompanyId and linked through
 * OfflineTransferOrderReceiveId. Convert methods map between the Rest types and the flat offline
 * rows in both directions, flattening warehouse and user objects into id and name columns.
 * SaveTransferOrderReceive returns the header's OfflineTransferOrderReceiveId as read after its
 * insert, and tags and items are then stored and queried under that id. Reads rebuild Rest objects
 * from the rows, and DeleteTransferOrderReceiveData removes all three parts. Every database call
 * runs under locker, and the async saves move that work onto Task.Run.
 */
namespace Core.Data
{
    using Core.Rest;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class TransferOrderReceiveDataAccess : BaseDataAccess
    {
        public TransferOrderReceiveDataAccess()
        {

        }

        #region Convert Methods

        /// <summary>
        /// When an existing offline row is passed in, its CompanyId and key are kept and only the
        /// order fields are overwritten, so the result can go to UpdateTransferOrderReceive. With
        /// null, a new row for the current company is created, ready for insert.
        /// </summary>
        public static TransferOrderReceiveOffline ConvertTransferOrderReceiveToOffline(TransferOrderReceive order, TransferOrderReceiveOffline offlineOrder = null)
        {
            if(offlineOrder == null)
            {
                offlineOrder = new TransferOrderReceiveOffline();
                offlineOrder.CompanyId = App.Settings.lastcompanyid;
            }
            offlineOrder.TransferOrderId = order.TransferOrderId;
            // OriginWarehouse and DestinationWarehouse are dereferenced without a check, so both
            // must be set. Only the three user references are null-checked.
            offlineOrder.OriginWarehouseId = order.OriginWarehouse.WarehouseId;
            offlineOrder.OriginWarehouseName = order.OriginWarehouse.WarehouseName;
            offlineOrder.DestinationWarehouseId = order.DestinationWarehouse.WarehouseId;
            offlineOrder.DestinationWarehouseName = order.DestinationWarehouse.WarehouseName;
            offlineOrder.Draft = order.Draft;
            offlineOrder.Completed = order.Completed;
            offlineOrder.RequiredBy = order.RequiredBy;
            offlineOrder.CreatedDate = order.CreatedDate;
            // A missing user is stored as id 0 with an empty name, because the offline row has
            // only flat columns.
            offlineOrder.PreparedByUserId = order.PreparedBy == null ? 0 : order.PreparedBy.UserId;
            offlineOrder.PreparedByUserName = order.PreparedBy == null ? "" : order.PreparedBy.UserName;
            offlineOrder.PreparedDate = order.PreparedDate;
            offlineOrder.ShipVia = order.ShipVia;
            offlineOrder.Deleted = order.Deleted;
            offlineOrder.DeletedByUserId = order.DeletedBy == null ? 0 : order.DeletedBy.UserId;
            offlineOrder.DeletedByUserName = order.DeletedBy == null ? "" : order.DeletedBy.UserName;
            offlineOrder.DeletedDate = order.DeletedDate;
            offlineOrder.Cancelled = order.Cancelled;
            offlineOrder.CancelledByUserId = order.CancelledBy == null ? 0 : order.CancelledBy.UserId;
            offlineOrder.CancelledByUserName = order.CancelledBy == null ? "" : order.CancelledBy.UserName;
            offlineOrder.CancelledDate = order.CancelledDate;
            offlineOrder.CancelledReason = order.CancelledReason;
            offlineOrder.Notes = order.Notes;
            offlineOrder.Shipped = order.Shipped;            
            return offlineOrder;
        }

        /// <summary>
        /// The reverse mapping always creates PreparedBy, DeletedBy and CancelledBy. A user stored
        /// as 0 with an empty name therefore comes back as an object with UserId 0, not as null.
        /// OfflineTransferOrderReceiveId is copied onto the Rest object. Tags and items are not
        /// included.
        /// </summary>
        public static TransferOrderReceive ConvertOfflineTransferOrderReceiveToRest(TransferOrderReceiveOffline order)
        {
            return new Rest.TransferOrderReceive()
            {
                TransferOrderId = order.TransferOrderId,
                OriginWarehouse = new Rest.WarehouseMiniNewRest() { WarehouseId = order.OriginWarehouseId, WarehouseName = order.OriginWarehouseName },
                DestinationWarehouse = new Rest.WarehouseMiniNewRest() { WarehouseId = order.DestinationWarehouseId, WarehouseName = order.DestinationWarehouseName },
                Draft = order.Draft,
                Completed = order.Completed,
                RequiredBy = order.RequiredBy,
                CreatedDate = order.CreatedDate,
                PreparedBy = new Rest.UserMiniNewRest() { UserId = order.PreparedByUserId, UserName = order.PreparedByUserName },
                PreparedDate = order.PreparedDate,
                ShipVia = order.ShipVia,
                Deleted = order.Deleted,
                DeletedBy = new Rest.UserMiniNewRest { UserId = order.DeletedByUserId, UserName = order.DeletedByUserName },
                DeletedDate = order.DeletedDate,
                Cancelled = order.Cancelled,
                CancelledBy = new Rest.UserMiniNewRest { UserId = order.CancelledByUserId, UserName = order.CancelledByUserName },
                CancelledDate = order.CancelledDate,
                CancelledReason = order.CancelledReason,
                Notes = order.Notes,
                OfflineTransferOrderReceiveId = order.OfflineTransferOrderReceiveId,
                Shipped = order.Shipped,
            };
        }
        #endregion

        #region Get and List Methods

        public static TransferOrderReceiveOffline GetOfflineTransferOrderReceive(int transferOrderId, int companyId, int offlineTransferOrderid = 0)
        {  
            // A transferOrderId of 0 switches the lookup to the local key. For example, (0, 5, 12)
            // selects OfflineTransferOrderReceiveId = 12, while (40, 5, 12) ignores the 12 and
            // selects TransferOrderId = 40.
            string whereClause = transferOrderId == 0 ? $"OfflineTransferOrderReceiveId = {offlineTransferOrderid}" : $"TransferOrderId = {transferOrderId}";

            lock (locker)
            {
                // First() throws InvalidOperationException when no row matches. If several headers
                // share a TransferOrderId, it returns whichever row comes back first.
                return BaseConn.Query<TransferOrderReceiveOffline>($"select * from transferorderreceiveoffline where {whereClause} and CompanyId = {companyId}").First();
            }
        }

        public static List<TransferOrderReceiveOffline> GetOfflineTransferOrderReceives(int companyId)
        {
            lock (locker)
            {
                return BaseConn.Query<TransferOrderReceiveOffline>($"select * from transferorderreceiveoffline where CompanyId = {companyId}");
            }
        }

        public static List<TransferOrderReceive> GetTransferOrderReceives(int companyId, int destinationWarehouseId)
        {
            List<TransferOrderReceive> transferOrderReceives = new List<TransferOrderReceive>();

            lock (locker)
            {
                // Keeps only receives bound for the given destination warehouse. Each row is
                // converted without its tags or items.
                List<TransferOrderReceiveOffline> transferOrderReceiveOffline = BaseConn.Query<TransferOrderReceiveOffline>($"select * from transferorderreceiveoffline where CompanyId = {companyId} and DestinationWarehouseId = {destinationWarehouseId}");

                foreach (TransferOrderReceiveOffline offlineTransferOrderReceive in transferOrderReceiveOffline)
                {
                    transferOrderReceives.Add(ConvertOfflineTransferOrderReceiveToRest(offlineTransferOrderReceive));
                }
            }
            return transferOrderReceives;
        }
        #endregion

        #region Save and Update Methods

        /// <summary>
        /// The insert runs on a thread-pool thread while holding locker. The id returned is read
        /// from the object after Insert.
        /// </summary>
        public async static Task<int> SaveTransferOrderReceive(TransferOrderReceive order)
        {
            return await Task.Run(() =>
            {
                lock (locker)
                {
                    // No existing row is passed, so every call inserts a new header, even for a
                    // TransferOrderId that is already stored.
                    var offlineOrder = ConvertTransferOrderReceiveToOffline(order);
                    BaseConn.Insert(offlineOrder);
                    return offlineOrder.OfflineTransferOrderReceiveId;
                }
            });
        }

        public static void UpdateTransferOrderReceive(TransferOrderReceiveOffline transferOrderReceiveOffline)
        {
            lock (locker)
            {
                // Update matches the row by its key. The object must therefore come from a read,
                // or from a converter call given an existing row.
                BaseConn.Update(transferOrderReceiveOffline);
            }
        }
        #endregion

        #region Tag Methods

        /// <summary>
        /// Copies only TagId, Name and Note; the offline keys are dropped.
        /// </summary>
        public static Core.Rest.Tag ConvertOfflineTagToRest(TagOffline tagOffline)
        {
            return new Core.Rest.Tag()
            {
                TagId = tagOffline.TagId,
                Name = tagOffline.Name,
                Note = tagOffline.Note
            };
        }

        public static TagOffline GetOfflineTag(int tagId, int companyId, int offlineTransferOrderReceiveId, int offlineTagId = 0)
        {
            // With tagId 0, the match is narrowed by OfflineTagId. For example, tagId 0 with
            // offlineTagId 3 adds "and OfflineTagId = 3", while a nonzero tagId adds nothing.
            string SQL = tagId == 0 ? $"and OfflineTagId = {offlineTagId}" : "";

            lock (locker)
            {
                // TagId is always in the where clause, and First() throws when nothing matches.
                return BaseConn.Query<TagOffline>(
                     $"select * " +
                      $"from tagoffline " +
                     $"where TagId = {tagId} and CompanyId = {companyId} and OfflineTransferOrderReceiveId = {offlineTransferOrderReceiveId} {SQL}")
                    .First();
            }
        }

        public static List<Tag> GetTagsForTransferOrderReceive(int companyId, int offlineTransferOrderReceiveId)
        {
            lock (locker)
            {
                List<Tag> tags = new List<Tag>();
                // Returns an empty list when the receive has no stored tags.
                List<TagOffline> offlineTags =
                    BaseConn.Query<TagOffline>(
                     $"select * " +
                      $"from tagoffline " +
                     $"where CompanyId = {companyId} and OfflineTransferOrderReceiveId = {offlineTransferOrderReceiveId}");

                foreach (TagOffline offlineTag in offlineTags)
                {
                    tags.Add(ConvertOfflineTagToRest(offlineTag));
                }
                return tags;
            }
        }

        /// <summary>
        /// Follows the same pattern as the order converter: a null offlineTag creates a row linked
        /// to the given receive and the current company. A passed-in row keeps its links and key.
        /// </summary>
        public static TagOffline ConvertTagToOffline(Tag tag, int offlineTransferOrderReceiveId, TagOffline offlineTag = null)
        {
            if(offlineTag == null)
            {
                offlineTag = new TagOffline();
                offlineTag.OfflineTransferOrderReceiveId = offlineTransferOrderReceiveId;
                offlineTag.CompanyId = App.Settings.lastcompanyid;
            }

            offlineTag.TagId = tag.TagId;
            offlineTag.Name = tag.Name;
            offlineTag.Note = tag.Note;
            return offlineTag;
        }

        /// <summary>
        /// Inserts in batches of 100, each in its own transaction, under a single hold of locker.
        /// For example, 250 tags give batches of 100, 100 and 50. If a later batch fails, the
        /// earlier batches stay stored. An empty list writes nothing.
        /// </summary>
        public async static Task SaveTagsOffline(List<TagOffline> tags)
        {
            int batchSize = 100;

            await Task.Run(() =>
            {
                lock (locker)
                {
                    for (int i = 0; i < tags.Count; i += batchSize)
                    {
                        // ToList copies the slice so that the transaction body works on a fixed
                        // batch.
                        var batch = tags.Skip(i).Take(batchSize).ToList();
                        BaseConn.RunInTransaction(() =>
                        {
                            BaseConn.InsertAll(batch, true);
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Conversion happens outside the lock; only the insert is serialised.
        /// </summary>
        public static void SaveTagOffline(Tag tag, int offlineTransferOrderReceiveId)
        {
            var offlineTag = ConvertTagToOffline(tag, offlineTransferOrderReceiveId);
            lock (locker)
            {
                BaseConn.Insert(offlineTag);
            }
        }

        public static void UpdateTag(TagOffline tag)
        {
            lock (locker)
            {
                BaseConn.Update(tag);
            }
        }
        #endregion

        #region Items Methods

        /// <summary>
        /// A null or empty SerialNumbers becomes an empty string, so callers never see null. The
        /// offline item key is written to both OfflineTransferOrderItemId and
        /// offlineTransferOrderItemId, and OfflineTransferOrderReceiveId goes to
        /// OfflineTransferOrderId.
        /// </summary>
        public static TransferOrderItemReceiveExtra ConvertOfflineTransferOrderItemReceiveToRest(TransferOrderItemReceiveOffline order)
        {
            return new Core.Rest.TransferOrderItemReceiveExtra(null)
            {
                TransferOrderItemId = order.TransferOrderItemId,
                ItemId = order.ItemId,
                Sku = order.Sku,
                Description = order.Description,
                Quantity = order.Quantity,
                UOM = order.UOM,
                AllocatedQuantity = order.AllocatedQuantity,
                PickedQuantity = order.PickedQuantity,
                DeliveredQuantity = order.DeliveredQuantity,
                ReceivedQuantity = order.ReceivedQuantity,
                SerialNumbers = string.IsNullOrEmpty(order.SerialNumbers) ? "" : order.SerialNumbers,
                OfflineTransferOrderItemId = order.OfflineTransferOrderItemId,
                OfflineTransferOrderId = order.OfflineTransferOrderReceiveId,
                LocationId = order.LocationId,
                offlineTransferOrderItemId = order.OfflineTransferOrderItemId,
                ShippedCount = order.ShippedCount
            };
        }

        public static TransferOrderItemReceiveOffline GetTransferOrderItemReceive(int transferOrderItemId, int companyId, int offlineTransferOrderReceiveId, int offlineTransferOrderItemId = 0)
        {
            // Uses the same switch as the header lookup. transferOrderItemId 0 selects by
            // OfflineTransferOrderItemId; otherwise the server item id is used. The match is
            // always limited to one offline receive and company.
            string whereClause = transferOrderItemId == 0 ? $"OfflineTransferOrderItemId = {offlineTransferOrderItemId}" : $"TransferOrderItemId = {transferOrderItemId}";

            lock (locker)
            {
                // First() throws when no item matches.
                return BaseConn.Query<TransferOrderItemReceiveOffline>(
                    $"select * " +
                     $"from transferorderitemreceiveoffline " +
                    $"where {whereClause} and CompanyId = {companyId} and OfflineTransferOrderReceiveId = {offlineTransferOrderReceiveId}")
                    .First();
            }
        }

        public static List<TransferOrderItemReceiveOffline> GetOfflineTransferOrderItemReceives(int companyId, int offlineTransferOrderReceiveId)
        {
            lock (locker)
            {
                return BaseConn.Query<TransferOrderItemReceiveOffline>(
                     $"select * " +
                      $"from transferorderitemreceiveoffline " +
                     $"where CompanyId = {companyId} and OfflineTransferOrderReceiveId = {offlineTransferOrderReceiveId}");
            }
        }

        /// <summary>
        /// The list is declared as TransferOrderItemReceive but holds TransferOrderItemReceiveExtra
        /// objects from the shared converter. GetExtendedTransferOrderItemReceives runs the same
        /// query but keeps the Extra type in its signature.
        /// </summary>
        public static List<TransferOrderItemReceive> GetTransferOrderItemReceives(int companyId, int offlineTransferOrderReceiveId)
        {
            lock (locker)
            {
                List<TransferOrderItemReceive> items = new List<TransferOrderItemReceive>();
                List<TransferOrderItemReceiveOffline> offlineItems =
                    BaseConn.Query<TransferOrderItemReceiveOffline>(
                     $"select * " +
                      $"from transferorderitemreceiveoffline " +
                     $"where CompanyId = {companyId} and OfflineTransferOrderReceiveId = {offlineTransferOrderReceiveId}");

                foreach(TransferOrderItemReceiveOffline offlineItem in offlineItems)
                {
                    items.Add(ConvertOfflineTransferOrderItemReceiveToRest(offlineItem));
                }
                return items;
            }
        }

        public static List<TransferOrderItemReceiveExtra> GetExtendedTransferOrderItemReceives(int companyId, int offlineTransferOrderReceiveId)
        {
            lock (locker)
            {
                List<TransferOrderItemReceiveExtra> items = new List<TransferOrderItemReceiveExtra>();
                List<TransferOrderItemReceiveOffline> offlineItems =
                    BaseConn.Query<TransferOrderItemReceiveOffline>(
                     $"select * " +
                      $"from transferorderitemreceiveoffline " +
                     $"where CompanyId = {companyId} and OfflineTransferOrderReceiveId = {offlineTransferOrderReceiveId}");

                foreach (TransferOrderItemReceiveOffline offlineItem in offlineItems)
                {
                    items.Add(ConvertOfflineTransferOrderItemReceiveToRest(offlineItem));
                }
                return items;
            }
        }
        
        /// <summary>
        /// Unlike the reverse mapping, OfflineTransferOrderItemId is not copied from the item. A
        /// new row gets its key on insert, and an existing row keeps its own.
        /// </summary>
        public static TransferOrderItemReceiveOffline ConvertTransferOrderItemReceiveToOffline(TransferOrderItemReceiveExtra item, int offlineTransferOrderReceiveId, TransferOrderItemReceiveOffline offlineItem = null)
        {
            if(offlineItem == null)
            {
                offlineItem = new TransferOrderItemReceiveOffline();
                offlineItem.OfflineTransferOrderReceiveId = offlineTransferOrderReceiveId;
                offlineItem.CompanyId = App.Settings.lastcompanyid;
            }
            offlineItem.TransferOrderItemId = item.TransferOrderItemId;
            offlineItem.ItemId = item.ItemId;
            offlineItem.Sku = item.Sku;
            offlineItem.Description = item.Description;
            offlineItem.Quantity = item.Quantity;
            offlineItem.UOM = item.UOM;
            offlineItem.AllocatedQuantity = item.AllocatedQuantity;
            offlineItem.PickedQuantity = item.PickedQuantity;
            offlineItem.DeliveredQuantity = item.DeliveredQuantity;
            offlineItem.ReceivedQuantity = item.ReceivedQuantity;
            offlineItem.SerialNumbers = item.SerialNumbers;
            offlineItem.LocationId = item.LocationId;
            offlineItem.ShippedCount = item.ShippedCount;
            return offlineItem;
        }

        /// <summary>
        /// Batches like SaveTagsOffline: 100 rows per transaction, all under one hold of locker. A
        /// failure keeps the batches already committed.
        /// </summary>
        public async static Task SaveTransferOrderItemsReceive(List<TransferOrderItemReceiveOffline> items)
        {
            int batchSize = 100;
            await Task.Run(() => 
            {
                lock (locker)
                {
                    for (int i = 0; i < items.Count; i += batchSize)
                    {
                        var batch = items.Skip(i).Take(batchSize).ToList();
                        BaseConn.RunInTransaction(() =>
                        {
                            BaseConn.InsertAll(batch, true);
                        });
                    }
                }
            });
        }

        public static void SaveTransferOrderItemReceive(TransferOrderItemReceiveExtra item, int offlineTransferOrderReceiveId)
        {
            // Always builds a new row, so each call adds another line under the given receive.
            var offlineItem = ConvertTransferOrderItemReceiveToOffline(item, offlineTransferOrderReceiveId);

            lock (locker)
            {
                BaseConn.Insert(offlineItem);
            }
        }

        public static void UpdateTransferOrderItemReceive(TransferOrderItemReceiveOffline item)
        {
            lock (locker)
            {
                // Matches the row by its key, so the item must come from a read or carry its key.
                BaseConn.Update(item);
            }
        }
        #endregion

        #region Remove Methods
        /// <summary>
        /// Deletes the header, then the tags, then the items for one offline receive, with no
        /// transaction. A failure partway leaves the later tables untouched.
        /// </summary>
        public static void DeleteTransferOrderReceiveData(int companyId, int offlineTransferOrderReceiveId)
        {
            lock (locker)
            {
                BaseConn.Query<TransferOrderReceiveOffline>($"delete from transferorderreceiveoffline where CompanyId = {companyId} and OfflineTransferOrderReceiveId = {offlineTransferOrderReceiveId}");
                BaseConn.Query<TagOffline>($"delete from tagoffline where CompanyId = {companyId} and OfflineTransferOrderReceiveId = {offlineTransferOrderReceiveId}");
                BaseConn.Query<TransferOrderItemReceiveOffline>($"delete from transferorderitemreceiveoffline where CompanyId = {companyId} and OfflineTransferOrderReceiveId = {offlineTransferOrderReceiveId}");
            }
        }
        /// <summary>
        /// Removes one item line only; the header and tags stay.
        /// </summary>
        public static void DeleteTransferOrderItemReceiveData(int companyId, int offlineTransferOrderReceiveId, int OfflineTransferOrderItemId)
        {
            lock (locker)
            {
                BaseConn.Query<TransferOrderItemReceiveOffline>($"delete from transferorderitemreceiveoffline where CompanyId = {companyId} and OfflineTransferOrderReceiveId = {offlineTransferOrderReceiveId} and OfflineTransferOrderItemId = {OfflineTransferOrderItemId}");
            }
        }

        /// <summary>
        /// Clears every receive header, tag and item for App.Settings.lastcompanyid. The company id
        /// is passed as a bound parameter here instead of being interpolated into the SQL.
        /// </summary>
        public static void DeleteAllTransferOrderReceiveData()
        {
            lock (locker)
            {
                BaseConn.Query<TransferOrderReceiveOffline>("delete from transferorderreceiveoffline where CompanyId = ?", App.Settings.lastcompanyid);
                BaseConn.Query<TagOffline>("delete from tagoffline where CompanyId = ?", App.Settings.lastcompanyid);
                BaseConn.Query<TransferOrderItemReceiveOffline>("delete from transferorderitemreceiveoffline where CompanyId = ?", App.Settings.lastcompanyid);
            }
        }
        #endregion
    }
}
