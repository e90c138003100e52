/*
 * Two searchable drop-down controls, each a search bar stacked with a list that shows while the
 * search entry has focus. Both build the same grid in CreateComboBox and pass selection, text and
 * focus events to the handlers in ComboBoxActions. Their own selection handler first clears and
 * unfocuses the search entry. ImprovedComboBox<T> binds the list to an observable ListItems
 * collection and keeps a separate snapshot (AllData), so callers can filter ListItems in place and
 * restore it with UndoFilter. ComboBox<T> instead holds a plain List<T> given at construction and
 * sets it straight into the list's ItemsSource.
 */
using System.ComponentModel;

using Core.Elements;
using Core.Views.Elements.DataLists.Cells;
using Core.TelriLia;

namespace Core.Views
{
    /// <summary>
    /// Expected use is to fill ListItems, call SetFinalData to take a snapshot, then filter
    /// ListItems in place and call UndoFilter to bring the full set back.
    /// </summary>
    public class ImprovedComboBox<T> : ContentView, INotifyPropertyChanged
    {
        private ContentPage page;
        private ListView pickerView;

        private ZenSearchBar searchView;

        /// <summary>
        /// Grid containing the list and entry.
        /// </summary>
        private Grid comboBox;

        /// <summary>
        /// Lexicon for "Search or scan location".
        /// </summary>
        private string mScanOrSearchLocation;

        /// <summary>
        /// Lexicon for "Location not found".
        /// </summary>
        private string mLocationNotFound;

        /// <summary>
        /// Lexicon for "Ok".
        /// </summary>
        private string mOk;
        private bool disabledDropDown;
        private bool overrideView;
        /// <summary>
        /// Snapshot of the full data set, null until SetFinalData runs; UndoFilter copies from it,
        /// so SetFinalData has to come first.
        /// </summary>
        private ZenObservableCollection<T> completedListItems;
        /// <summary>
        /// Starts empty rather than null, so the height calculation in CreateComboBox sees zero
        /// items and the list starts at height 0.
        /// </summary>
        private ZenObservableCollection<T> _list = new ZenObservableCollection<T>();

        public ZenObservableCollection<T> ListItems {
            get => _list;
            set
            {
                _list = value;
                // Caps the list at three visible rows: with RowHeight 50, two items give 100 and
                // five give 150, and anything beyond three rows scrolls.
                pickerView.HeightRequest = _list.Count < 3 ? pickerView.RowHeight * _list.Count : pickerView.RowHeight * 3;
                // The list's ItemsSource is bound to this property, so this notification is what
                // points the list at the new collection.
                OnPropertyChanged(nameof(ListItems));
            }
        }

        public ZenObservableCollection<T> AllData {
            get => completedListItems;
        }

        public bool OverrideDropDownView {
            set => overrideView = value;
        }

        public ListView DropDown {
            get => pickerView;
        }

        public ZenSearchEntry SearchBar {
            get => searchView.Entry;
        }

        public ContentPage Page {
            get => page;
            set => page = value;
        }

        /// <summary>
        /// disabledDropDown is read before CreateComboBox because the grid layout depends on it.
        /// The theme colours come afterwards because SearchBar and DropDown only exist once
        /// CreateComboBox has built them.
        /// </summary>
        public ImprovedComboBox(ComboBoxActions actions, bool includeBarcode = false)
        {
            disabledDropDown = actions.DisabledDropDown;
            Content = CreateComboBox(actions, includeBarcode);
            SearchBar.SetAppThemeColor(Entry.TextColorProperty, Colors.Black, Colors.White);
            SearchBar.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            // With the drop-down disabled the list is never put into the grid, so it is left
            // unstyled.
            if (!disabledDropDown) {
                DropDown.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            }
        }

        /// <summary>
        /// Copies the items one by one into a new collection, so later in-place filtering of
        /// ListItems leaves the snapshot untouched. It also resizes the list, because adding to
        /// ListItems does not go through its setter.
        /// </summary>
        public void SetFinalData()
        {
            ZenObservableCollection<T> final = new ZenObservableCollection<T>();
            foreach (T item in _list) {
                final.Add(item);
            }
            completedListItems = final;
            pickerView.HeightRequest = _list.Count < 3 ? pickerView.RowHeight * _list.Count : pickerView.RowHeight * 3;
        }

        /// <summary>
        /// Refills the bound collection in place from the snapshot rather than replacing it, so the
        /// ListView keeps the same ItemsSource.
        /// </summary>
        public void UndoFilter()
        {
            _list.Clear();
            _list.AddRange(completedListItems);
        }
        private void InitLexicon()
        {
            mLocationNotFound = ZenStrings.LocationNotFound;
            mScanOrSearchLocation = ZenStrings.ScanOrSearchLocation;
            mOk = ZenStrings.Ok;
        }

        private Grid CreateComboBox(ComboBoxActions actions, bool includeBarcode)
        {
            InitLexicon();

            searchView = new ZenSearchBar("Search", includeBarcode);

            pickerView = new ListView
            {
                IsVisible = false,
                Margin = new Thickness(0)
            };

            // With this control as binding context, ItemsSource follows the ListItems property, so
            // replacing ListItems re-points the list.
            pickerView.BindingContext = this;
            pickerView.SetBinding(ListView.ItemsSourceProperty, "ListItems");

            DataTemplate template = new DataTemplate(typeof(ComboBoxListCell));
            pickerView.ItemTemplate = template;
            pickerView.RowHeight = 50;
            pickerView.HeightRequest = _list.Count < 3 ? pickerView.RowHeight * _list.Count : pickerView.RowHeight * 3;

            // How the combobox presents list items
            pickerView.SeparatorColor = Colors.Black;

            // Handles taps on the combobox's display list
            pickerView.ItemSelected += (sender, e) =>
            {
                // This handler is added before actions.ItemSelected, so it runs first. Clearing
                // non-empty text raises TextChanged and unfocusing raises Unfocused, which reach
                // actions.TextChanged and actions.SearchLostFocus before the caller's selection
                // handler runs.
                SearchBar.Text = string.Empty;
                SearchBar.Unfocus();
            };

            pickerView.ItemSelected += actions.ItemSelected;
            // Without OverrideDropDownView, gaining focus shows the list and losing focus hides
            // it. With the override on, both handlers leave IsVisible as it is and hand visibility
            // to the caller.
            searchView.Entry.Focused += (sender, e) => { pickerView.IsVisible = !overrideView || pickerView.IsVisible; };
            searchView.Entry.Unfocused += (sender, e) => { pickerView.IsVisible = overrideView && pickerView.IsVisible; };
            searchView.Entry.TextChanged += actions.TextChanged;
            searchView.Entry.Unfocused += actions.SearchLostFocus;
            searchView.Entry.Focused += actions.SearchGainedFocus;
            pickerView.VerticalOptions = LayoutOptions.Start;

            comboBox = new Grid { RowSpacing = 0 };
            // There are three layouts: the search bar alone in a 50-unit row when the drop-down is
            // disabled; the list in a star row above a 50-unit search row; or, by default, the
            // search row on top with the list below.
            if (disabledDropDown)
            {
                comboBox.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                };
                comboBox.Add(searchView, 0, 0);
            } else if (actions.ListAboveSearch)
            {
                comboBox.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }
                };
                comboBox.Add(pickerView, 0, 0);
                comboBox.Add(searchView, 0, 1);
            }
            else
            {
                comboBox.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                };
                comboBox.Add(searchView, 0, 0);
                comboBox.Add(pickerView, 0, 1);
            }
            
            return comboBox;
        }
    }
    /// <summary>
    /// Backed by a plain List&lt;T&gt;, which raises no change notifications, so new contents reach
    /// the list only by assigning ListItems, which sets ItemsSource directly.
    /// </summary>
    public class ComboBox<T> : ContentView, INotifyPropertyChanged
    {
        private ContentPage page;
        private ListView pickerView;

        private ZenSearchBar searchView;

        /// <summary>
        /// List containing the data to be filtered and displayed.
        /// </summary>
        private List<T> list;

        /// <summary>
        /// Grid containing the list and entry.
        /// </summary>
        private Grid comboBox;

        /// <summary>
        /// Lexicon for "Search or scan location".
        /// </summary>
        private string mScanOrSearchLocation;

        /// <summary>
        /// Lexicon for "Location not found".
        /// </summary>
        private string mLocationNotFound;

        /// <summary>
        /// Lexicon for "Ok".
        /// </summary>
        private string mOk;

        private bool disabledDropDown;
        private bool overrideView;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public List<T> ListItems
        {
            // Creates and stores an empty list on first read if none is held.
            get => list ?? (list = new List<T>());
            set
            {
                list = value;
                pickerView.ItemsSource = list;
                OnPropertyChanged("ListItems");
            }
        }

        public bool OverrideDropDownView {
            set => overrideView = value;
        }

        public ListView DropDown {
            get => pickerView;
        }

        public ZenSearchEntry SearchBar {
            get => searchView.Entry;
        }

        public ContentPage Page
        {
            get => page;
            set => page = value;
        }

        public ComboBox(List<T> comboList, ComboBoxActions actions, bool includeBarcode = false)
        {
            disabledDropDown = actions.DisabledDropDown;
            // Stored before CreateComboBox, which reads its Count and hands it to ItemsSource; a
            // null comboList makes that Count read throw.
            list = comboList;
            Content = CreateComboBox(actions, includeBarcode);
            SearchBar.SetAppThemeColor(Entry.TextColorProperty, Colors.Black, Colors.White);
            SearchBar.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            if (!disabledDropDown)
            {
                DropDown.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            }
        }
        private void InitLexicon()
        {
            mLocationNotFound = ZenStrings.LocationNotFound;
            mScanOrSearchLocation = ZenStrings.ScanOrSearchLocation;
            mOk = ZenStrings.Ok;
        }

        private Grid CreateComboBox(ComboBoxActions actions, bool includeBarcode)
        {
            InitLexicon();

            searchView = new ZenSearchBar("Search", includeBarcode);

            pickerView = new ListView
            {
                IsVisible = false,
                Margin = new Thickness(0),
                ItemsSource = list
            };

            DataTemplate template = new DataTemplate(typeof(ComboBoxListCell));
            pickerView.ItemTemplate = template;
            pickerView.RowHeight = 50;
            // Same three-row cap as above, computed from the constructor's list; here the
            // ListItems setter does not recompute it.
            pickerView.HeightRequest = list.Count < 3 ? pickerView.RowHeight * list.Count : pickerView.RowHeight * 3;

            // How the combobox presents list items
            pickerView.SeparatorColor = Colors.Black;

            // Handles taps on the combobox's display list
            pickerView.ItemSelected += (sender, e) =>
            {
                SearchBar.Text = string.Empty;
                SearchBar.Unfocus();
            };

            pickerView.ItemSelected += actions.ItemSelected;
            searchView.Entry.Focused += (sender, e) => { pickerView.IsVisible = !overrideView || pickerView.IsVisible; };
            searchView.Entry.Unfocused += (sender, e) => { pickerView.IsVisible = overrideView && pickerView.IsVisible; };
            searchView.Entry.TextChanged += actions.TextChanged;
            searchView.Entry.Unfocused += actions.SearchLostFocus;
            searchView.Entry.Focused += actions.SearchGainedFocus;
            pickerView.VerticalOptions = LayoutOptions.Start;

            comboBox = new Grid { RowSpacing = 0 };
            if (disabledDropDown)
            {
                comboBox.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                };
                comboBox.Add(searchView, 0, 0);
            } else if (actions.ListAboveSearch)
            {
                comboBox.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }
                };
                comboBox.Add(pickerView, 0, 0);
                comboBox.Add(searchView, 0, 1);
            }
            else
            {
                comboBox.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                };
                comboBox.Add(searchView, 0, 0);
                comboBox.Add(pickerView, 0, 1);
            }
            return comboBox;
        }
    }
}
