/*
 * Shows the items of one cycle-count location in a list, merging entries for the same item into
 * one row and applying saved draft counts. When the control loads, the location's items are
 * stamped with its location id and copied into a shared static collection, then grouped into the
 * static grouped collection. Matching draft counts then update the grouped rows, and unexpected
 * drafts are appended through AddItem, which regroups everything. RefreshList binds the grouped
 * rows to the table on the main thread, while LoadDataListAsync is a separate path that fills the
 * table from the base class's pending action.
 */
using Core.Data;
using Core.Rest;
using ItemMaster = Core.Rest.ItemMaster;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using System.ComponentModel;

namespace Core.Elements
{
    public class CycleItemListLoadable : DataListLoadable<ItemMaster>, INotifyPropertyChanged
    {
        private ZenObservableCollection<ItemMaster> _Items;

        /// <summary>
        /// Both collections are static, so every instance shares them and each Loaded handler
        /// replaces them.
        /// </summary>
        public static ZenObservableCollection<ItemMaster> allItems;
        public static ZenObservableCollection<ItemMaster> groupedItems;
        public int locationId;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only the setter raises a change notification; GroupItems changes the collection in place
        /// through the getter.
        /// </summary>
        public ZenObservableCollection<ItemMaster> GroupedItems
        {
            get => groupedItems;
            set
            {
                groupedItems = value;
                OnPropertyChanged("GroupedItems");
            }
        }

        public CycleItemListLoadable(CycleCountLocation cycleCountLocation, List<CycleCountLocationCount> draftCounts) : base(
            ListViewCachingStrategy.RecycleElement, false)
        {
            _Table.RowHeight = 175;
            _Table.SetAppThemeColor(ListView.BackgroundColorProperty, AppColors.PageBackground,
                AppColors.PageBackgroundDark);
            _Table.SetAppThemeColor(ListView.SeparatorColorProperty, AppColors.PageBackgroundDark,
                AppColors.ListSeperatorDark);
            _Table.ItemTemplate = new DataTemplate(typeof(CycleCountItemListCell));
            // Kept so that items added later through AddItem get the same location id.
            locationId = cycleCountLocation.Location.Id;

            // The collections must exist before GroupItems runs, because it reads allItems and
            // clears GroupedItems; drafts are applied afterwards so they land on the grouped rows.
            Loaded += async (sender, e) =>
            {
                await Dispatcher.DispatchAsync(() =>
                {
                    allItems = new ZenObservableCollection<ItemMaster>();
                    foreach (ItemMaster item in cycleCountLocation.Items)
                        item.LocationId = locationId;
                    allItems.AddRange(cycleCountLocation.Items);
                    groupedItems = new ZenObservableCollection<ItemMaster>();
                });

                await GroupItems();

                // A draft flagged 1 describes an item outside the location's list, and a draft
                // flagged 0 is a count for an existing item.
                var unexpectedDraftCount = draftCounts.Where(unexpectedItem => unexpectedItem.unexpected == 1).ToList();
                var countedDraftCount = draftCounts.Where(countedItems => countedItems.unexpected == 0).ToList();

                foreach (ItemMaster item in GroupedItems)
                {
                    // Matches on id, lot, serial and expiry but not description, and only the
                    // first matching draft is applied to each row.
                    CycleCountLocationCount? found = countedDraftCount.Find(dc =>
                        dc.imasterid == item.IMasterId && dc.lotnumber == item.LotNumber && dc.serial == item.Serial &&
                        dc.expirationdate == item.ExpirationDate);
                    if (found != null)
                        item.UpdateFromOfflineCount(found);
                }
      
                // Each AddItem regroups the whole list, so three unexpected drafts cause three
                // full regroupings.
                foreach (CycleCountLocationCount unexpectedDraftItem in unexpectedDraftCount)
                    await AddItem(new ItemMaster(unexpectedDraftItem) { Unexpected = 1 });
            };
        }

        /// <summary>
        /// For each item, it takes the copies still in tempList that share its id, lot, serial,
        /// expiry and description; the first copy becomes the row and absorbs the others' counts.
        /// </summary>
        private async Task GroupItems()
        {
            await Dispatcher.DispatchAsync(() => { GroupedItems.Clear(); });

            var tempList = allItems.ToList();

            foreach (ItemMaster item in allItems)
            {
                {
                    List<ItemMaster> itemList = tempList.FindAll(im =>
                        im.IMasterId == item.IMasterId && im.LotNumber == item.LotNumber &&
                        im.Serial == item.Serial && im.ExpirationDate == item.ExpirationDate && 
                        im.Description == item.Description
                    );

                    ItemMaster? groupItem = null;
                    foreach (ItemMaster listItem in itemList)
                    {
                        if (groupItem == null)
                        {
                            groupItem = listItem;
                        }
                        else
                        {
                            groupItem.Expected += listItem.Expected;
                            // With a serial, Found and Damaged only grow while they are not 1: a
                            // group Found of 0 plus 1 gives 1, and a group Found of 1 stays 1.
                            // Without a serial the counts are plain sums, so 3 and 2 give 5.
                            if (!string.IsNullOrEmpty(groupItem.Serial))
                            {
                                groupItem.Found += groupItem.Found != 1 ? listItem.Found : 0;
                                groupItem.Damaged += groupItem.Damaged != 1 ? listItem.Damaged : 0;
                            }
                            else
                            {
                                groupItem.Found += listItem.Found;
                                groupItem.Damaged += listItem.Damaged;
                            }
                            // the group item now holds these amounts: a later grouping must not add them again
                            listItem.Expected = listItem.Found = listItem.Damaged = 0;
                        }
                    }

                    // groupItem is null when an earlier item already removed these copies from
                    // tempList, so no second row is added.
                    if (groupItem != null)
                    {
                        await Dispatcher.DispatchAsync(() => { GroupedItems.Add(groupItem); });
                    }

                    // Removes copies matching on id, SKU, lot, serial and expiry, so later
                    // duplicates in allItems find nothing left.
                    tempList.RemoveAll(im =>
                        im.IMasterId == item.IMasterId && im.SKU == item.SKU && im.LotNumber == item.LotNumber &&
                        im.Serial == item.Serial && im.ExpirationDate == item.ExpirationDate);
                }
            }
            RefreshList();
        }

        public async Task AddItem(ItemMaster item)
        {
            item.LocationId = locationId;
            allItems.Add(item);

            await GroupItems();
        }

        /// <summary>
        /// Binds the grouped rows, stops the refresh indicator and removes the header, all on the
        /// main thread.
        /// </summary>
        public void RefreshList()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _Table.ItemsSource = GroupedItems;
                _Table.EndRefresh();
                Children.Remove(_Header);
            });
        }

        /// <summary>
        /// The table is bound to an empty list first, so any exception leaves it empty; EndRefresh
        /// runs either way.
        /// </summary>
        public override async Task LoadDataListAsync()
        {
            _Table.ItemsSource = new ObservableList<ItemMaster>();
            try
            {
                _Items = new ZenObservableCollection<ItemMaster>();
                _Items.AddRange(await _AsyncAction);

                // Gives each row its position as ColorIndex: 0, 1, 2 and so on.
                for (int i = 0; i < _Items.Count; i++)
                    _Items[i].ColorIndex = i;

                MainThread.BeginInvokeOnMainThread(() => { _Table.ItemsSource = _Items; });
            }
            catch (Exception)
            {
            }

            MainThread.BeginInvokeOnMainThread(() => { _Table.EndRefresh(); });
        }
    }
}
