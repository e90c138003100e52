/*
 * Provides a searchable warehouse picker: a search bar above a list of warehouses the user can
 * switch to. The constructor loads all warehouses and drops those outside the user's allowed set
 * when restriction applies. The full list stays in _dataSource, while Source, bound to the list
 * view, holds the filtered suggestions. Typing filters Source by name or, with a "whid+" prefix,
 * by id. Picking a row, or leaving the field with an exact match, sets SelectedWhid and shows the
 * choice as the placeholder. The logged-in user's current warehouse is left out of suggestions and
 * is not accepted from typed text.
 */
using Core.Data;
using Core.Elements;
using Core.Helpers;
using Core.Views.Elements.DataLists.Cells;

namespace Core.Views.Elements
{
    public class WarehouseComboBox : ContentView, System.ComponentModel.INotifyPropertyChanged
    {
        ZenSearchBar _entry = null;
        ZenObservableCollection<ComboBoxListData> _dataSource;

        ZenObservableCollection<ComboBoxListData> _suggestions;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        CollectionView _suggestionsView;
        public int SelectedWhid { get; set; }

        /// <summary>
        /// Setting Source raises PropertyChanged, so the CollectionView bound to it in the
        /// constructor switches to the new list.
        /// </summary>
        public ZenObservableCollection<ComboBoxListData> Source
        {
            get => _suggestions;
            set
            {
                _suggestions = value;
                OnPropertyChanged(nameof(Source));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public WarehouseComboBox(bool ignoreRestriction = false)
        {
            ZenGrid view = new ZenGrid(false);

            string type = Lang.Lexicon.GetConcept("WAREHOUSE").ToLower();

            string placeholder = string.Format(Core.TelriLia.ZenStrings.ScanSearchSelect, type);
            _entry = new ZenSearchBar(placeholder, true);

            List<ComboBoxListData> toAdd = new List<ComboBoxListData>();

            var Warehouses = WarehouseDataAccess.GetWarehouses();
            var allowedWarehouses = UserDataAccess.GetUserRestrictWarehouseIds(App.LoggedInUser.userid);

            foreach (var wh in Warehouses)
            {
                // With restriction on, a warehouse outside the allowed ids is skipped unless
                // ignoreRestriction is true. With restriction off, every warehouse is listed.
                if (App.LoggedInUser.restrictwarehouses)
                {
                    if (!allowedWarehouses.Contains(wh.whid) && !ignoreRestriction)
                        continue;
                }

                toAdd.Add(new ComboBoxListData()
                {
                    Id = wh.whid,
                    RowText = wh.whname
                });
            }

            _dataSource = new ZenObservableCollection<ComboBoxListData>(toAdd);

            // The current warehouse is looked up so it can be removed from the initial
            // suggestions, while _dataSource keeps it for later lookups.
            var currentWarehouse = _dataSource.Find(data => { return data.Id == App.LoggedInUser.whid; });

            _suggestions = new ZenObservableCollection<ComboBoxListData>(toAdd);

            _suggestions.Remove(currentWarehouse);

            _suggestionsView = new CollectionView() { SelectionMode = SelectionMode.Single };

            // With two or more listed warehouses, an empty list means the search matched nothing.
            // With one or none, the switch warning is shown instead.
            _suggestionsView.EmptyView = toAdd.Count > 1 ? 
                string.Format(Core.TelriLia.ZenStrings.NoMatching, type) :
                string.Format(Core.TelriLia.ZenStrings.NoWarehousesSwitchWarning, Lang.Lexicon.GetConcept("WAREHOUSE", false).ToLower());

            _suggestionsView.ItemTemplate = new DataTemplate(() =>
            {
                var label = new ZenLabel
                {
                    HeightRequest = 50,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, nameof(ComboBoxListData.RowText));

                return label;
            });

            // The list binds to this control's Source property, so filtering only needs to assign
            // Source.
            _suggestionsView.BindingContext = this;
            _suggestionsView.SetBinding(ItemsView.ItemsSourceProperty, nameof(Source));

            _entry.Entry.TextChanged += Entry_TextChanged;
            _entry.Entry.Unfocused += _entry_Unfocused;
            _entry.Entry.Focused += Entry_Focused;
            _suggestionsView.SelectionChanged += _suggestionsView_SelectionChanged;

            view.AddRow(50);
            view.AddRow(1, GridUnitType.Star);
            view.Add(_entry, 0, 0);
            view.Add(_suggestionsView, 0, 1);

            this.Content = view;
        }

        public void UnfocusEntry()
        {
            _entry.Entry.Unfocus();
        }

        private void _suggestionsView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = e.CurrentSelection.FirstOrDefault() as ComboBoxListData;

            if (selectedItem != null)
            {
                SelectedWhid = selectedItem.Id;
                _entry.Entry.Placeholder = selectedItem.RowText;
                _entry.Entry.Text = string.Empty;
            }

            UnfocusEntry();
        }

        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            ZenSearchEntry entry = sender as ZenSearchEntry;

            if (entry != null && entry.Text != string.Empty)
            {
                entry.Text = string.Empty;
            }
        }

        private void _entry_Unfocused(object sender, FocusEventArgs e)
        {
            ZenSearchEntry bar = (ZenSearchEntry)sender;
            ComboBoxListData found = null;

            // A "whid+" prefix means an id lookup: for "whid+12" the text after the plus, "12",
            // must equal an id exactly. Otherwise the whole text must equal a name, ignoring case.
            if (bar.Text.StartsWith("whid+"))
            {
                var idString = bar.Text.Split("+")[1];

                found = _dataSource.Find(data => { return data.Id.ToString().Equals(idString); });
            }
            else
                found = _dataSource.Find(data => { return data.RowText.Equals(bar.Text, StringComparison.InvariantCultureIgnoreCase); });

            // The current warehouse is ignored, so entering it leaves SelectedWhid and the
            // placeholder unchanged.
            if (found != null && found.Id != App.LoggedInUser.whid)
            {
                SelectedWhid = found.Id;
                _entry.Entry.Placeholder = found.RowText;
                _entry.Entry.Text = string.Empty;
            }
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var currentWarehouse = _dataSource.Find(data => { return data.Id == App.LoggedInUser.whid; });

            // When the helper reports no text, the list reverts to every warehouse except the
            // current one.
            if (!StringHelper.StringContainsText(e.NewTextValue))
            {
                Source = _dataSource.FindAll(data => { return data.Id != App.LoggedInUser.whid; });
                return;
            }

            if (e.NewTextValue.StartsWith("whid+"))
            {
                var idString = e.NewTextValue.Split("+")[1];

                // Id filtering here is a substring match, unlike the exact match on unfocus:
                // "whid+1" keeps ids 1, 10 and 21.
                var found = _dataSource.FindAll(data => { return data.Id.ToString().Contains(idString); });
                found.Remove(currentWarehouse);

                Source = found;
            }
            else
            {
                // Name filtering is a case-insensitive substring match, so "nor" matches a name
                // containing "North".
                var found = _dataSource.FindAll(data => { return data.RowText.Contains(e.NewTextValue, StringComparison.InvariantCultureIgnoreCase); });
                found.Remove(currentWarehouse);
                Source = found;
            }
        }
    }
}
