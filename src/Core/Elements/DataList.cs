/*
 * A vertical stack holding a header grid above a ListView, whose columns, labels, cell template
 * and row sizing are chosen by DataListType. SearchReceiveItems filters a supplied collection of
 * receive lines by substring matches on several fields and binds the filtered list.
 * ClearReceiveSearch binds the full collection again. The _Modified flag records whether a
 * filtered list is showing, so clearing re-binds only after a search actually replaced the source.
 */
using System;
using Core.Data;
using Core.Lang;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
namespace Core.Elements {
	public class DataList<T> : StackLayout {
		public ListView Table {
			get {
				return this._Table;
			}
		}

		protected Microsoft.Maui.Controls.Grid Header = new Microsoft.Maui.Controls.Grid ();
		protected ListView _Table = new ListView (ListViewCachingStrategy.RecycleElement);
		private ZenObservableCollection<ReceivePOViewModel> TableItems;

		private string _PreviousSearch;
		private bool _Modified = false;

		public DataList (ZenObservableCollection<T> data, DataListType type) {
			_Table.ItemsSource = data;

			_Table.SetAppThemeColor (ListView.SeparatorColorProperty, AppColors.ListSeperator, AppColors.ListSeperatorDark);
			_Table.SetAppThemeColor (ListView.BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);
			_Table.SeparatorVisibility = SeparatorVisibility.None;

			// Replaces the field-initialised grid before it is added to the stack, so the grid
			// that ConfigColumns fills is the one displayed.
			Header = new DataListCellGrid ();
			this.Header.MinimumHeightRequest = 35;

			this.Spacing = 0;
			this.Children.Add (Header);
			this.Children.Add (_Table);
			this.HorizontalOptions = LayoutOptions.Fill;
			this.VerticalOptions = LayoutOptions.Fill;

			// Columns are configured after both children are added; the header background is
			// themed afterwards for every type.
			ConfigColumns (type);

			this.Header.SetAppThemeColor(View.BackgroundColorProperty, AppColors.ListHeaderBackground, AppColors.ListHeaderBackgroundDark);
		}

		/// <summary>
		/// A type not handled here leaves the header empty and the table without an item template.
		/// </summary>
		private void ConfigColumns (DataListType type) {
			switch (type) {
				case DataListType.ReceiveDataList:
					this.Header.ColumnDefinitions = new ColumnDefinitionCollection {
						new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
					};

					DataListCellLabel itemlabel = new DataListCellLabel ();
					itemlabel.SetAppThemeColor (Label.TextColorProperty, AppColors.ListHeaderText, AppColors.ListHeaderTextDark);
					itemlabel.SetAppThemeColor (VisualElement.BackgroundColorProperty, AppColors.ListHeaderBackground, AppColors.ListHeaderBackgroundDark);
					DataListCellLabel itemlabel2 = new DataListCellLabel ();
					itemlabel2.SetAppThemeColor (Label.TextColorProperty, AppColors.ListHeaderText, AppColors.ListHeaderTextDark);
					itemlabel2.SetAppThemeColor (VisualElement.BackgroundColorProperty, AppColors.ListHeaderBackground, AppColors.ListHeaderBackgroundDark);
					// The second header column is centred, while the first is indented by its
					// padded wrapper.
					itemlabel2.HorizontalOptions = LayoutOptions.Center;
					itemlabel2.HorizontalTextAlignment = TextAlignment.Center;
					itemlabel.Text = Lexicon.GetConcept ("ORDERS", false);
					itemlabel2.Text = Lexicon.GetConcept ("SUPPLIER", false);

					ContentView firstColWrapper = new ContentView();
					firstColWrapper.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.ListHeaderBackground, AppColors.ListHeaderBackgroundDark);
					firstColWrapper.Content = itemlabel;
					firstColWrapper.Padding = new Thickness(10, 0, 0, 0);

					Header.Add (firstColWrapper, 0, 0);
					Header.Add (itemlabel2, 1, 0);

					this._Table.ItemTemplate = new DataTemplate (typeof (ReceiveDataListCell));
					break;

				case DataListType.ReceivePODataList:
					// These list types hide the header and use fixed 150-unit rows.
					Header.IsVisible = false;

					this._Table.RowHeight = 150;
					this._Table.ItemTemplate = new DataTemplate (typeof (ReceivePODataListCell));
					break;

				case DataListType.ReceiveNoPODataList:
					Header.IsVisible = false;

					this._Table.RowHeight = 150;
					this._Table.SetAppThemeColor (ListView.SeparatorColorProperty, AppColors.ListSeperator, AppColors.ListSeperatorDark);
					// HasUnevenRows lets rows of this list differ in height.
					this._Table.HasUnevenRows = true;
					this._Table.ItemTemplate = new DataTemplate (typeof (ReceiveNoPODataListCell));
					break;

				// Unlike the receive header, these labels get no theme colours here.
				case DataListType.PickDataList:
					this.Header.ColumnDefinitions = new ColumnDefinitionCollection {
						new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
					};

					DataListCellLabel pickitemlabel = new DataListCellLabel ();
					DataListCellLabel pickitemCustomerlabel = new DataListCellLabel ();

					pickitemlabel.Text = Lexicon.GetField ("CUSTOMERORDER", "COFORDERNO");
					pickitemCustomerlabel.Text = Lexicon.GetConcept ("CUSTOMERS");

					Header.Add (pickitemlabel, 0, 0);
					Header.Add (pickitemCustomerlabel, 1, 0);

					this._Table.ItemTemplate = new DataTemplate (typeof (PickDataListCell));
					break;
			}
		}

		/// <summary>
		/// Returns -1 when the lowercased term is "", "i" or "im" (so "IM" also returns -1).
		/// Otherwise it returns the match count when the filter narrows the list, or the full count
		/// when every item matches.
		/// </summary>
		public int SearchReceiveItems (string searchTerm, ZenObservableCollection<ReceivePOViewModel> itemList) {
			TableItems = itemList;
			searchTerm = searchTerm.ToLower ();
			if (searchTerm != "" && searchTerm != "i" && searchTerm != "im") {
				_PreviousSearch = searchTerm;
				if (_Table != null) {
					// An item matches when the lowercased term appears in its item number, its
					// item master's UPC, its description, any of its five user fields, or its UOM
					// barcode (compared case-insensitively).
					var items = TableItems.FindAll (receiveItems => receiveItems.polvitemno.ToLower ().Contains (searchTerm)
						|| ItemMasterDataAccess.GetItemMasterById(receiveItems.imasterid).imasterupc.ToLower ().Contains (searchTerm)
						|| receiveItems.poldesc.ToLower ().Contains (searchTerm)
                        || receiveItems.Userfield1.ToLower ().Contains (searchTerm)
                        || receiveItems.Userfield2.ToLower().Contains(searchTerm)
                        || receiveItems.Userfield3.ToLower().Contains(searchTerm)
                        || receiveItems.Userfield4.ToLower().Contains(searchTerm)
                        || receiveItems.Userfield5.ToLower().Contains(searchTerm)
                        || (ItemMasterUOMDataAccess.GetUOMByName (receiveItems.imasterid, receiveItems.UomName) != null && ItemMasterUOMDataAccess.GetUOMByName(receiveItems.imasterid, receiveItems.UomName).barcode.Contains (searchTerm, StringComparison.OrdinalIgnoreCase)));
					// If the counts differ, only part of the list matched. For example, 3 of 10
					// matching items get colour indexes 0..2 and 3 is returned.
					if (items.Count != TableItems.Count) {
						for (int i = 0; i < items.Count; i++) {
							items[i].colorIndex = i;
						}

						MainThread.BeginInvokeOnMainThread(async () => {
							this._Table.ItemsSource = items;
						});

                        // Marks that a filtered list is bound, so ClearReceiveSearch knows to
                        // restore the full one.
                        _Modified = true;
                        return items.Count;
					} else if(((ZenObservableCollection<ReceivePOViewModel>)_Table.ItemsSource).Count != TableItems.Count) {
						MainThread.BeginInvokeOnMainThread(async () => {
							this._Table.ItemsSource = TableItems;
						});
					}
					return TableItems.Count;
				}
			}
			return -1;
		}

		/// <summary>
		/// Does nothing unless a search replaced the source. The search rewrote colorIndex on the
		/// same item objects, so the full collection is renumbered 0..n-1 before it is re-bound.
		/// </summary>
		public void ClearReceiveSearch(ZenObservableCollection<ReceivePOViewModel> itemList) {
			TableItems = itemList;
			if (_Modified) {
				if(TableItems != null)
				{
					for(int i = 0; i < TableItems.Count; i++)
					{
						TableItems[i].colorIndex = i;
					}
				}

				MainThread.BeginInvokeOnMainThread(async () => {
					this._Table.ItemsSource = TableItems;
				});

                _Modified = false;
				_PreviousSearch = "";
			}
		}
	}
}
