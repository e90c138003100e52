/*
 * A grid holding a ListView, with an optional header row above it. LoadDataList starts the refresh
 * indicator and then LoadDataListAsync, which awaits the task in _AsyncAction, copies its results
 * into a new ObservableList, binds that list, and ends the refresh. Subclasses either assign
 * _AsyncAction before loading or override LoadDataListAsync.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Core.Elements
{
	public class DataListLoadable<T> : Grid
	{
		public ListView Table
		{
			get
			{
				return this._Table;
			}
		}

		/// <summary>
		/// Set by subclasses before loading; awaited by the base LoadDataListAsync.
		/// </summary>
		protected Task<List<T>> _AsyncAction;
		protected ListView _Table;
		protected DataListCellGrid _Header = new DataListCellGrid ();
		
		public DataListLoadable(ListViewCachingStrategy strategy = ListViewCachingStrategy.RecycleElement, bool includeHeader = false) 
		{

			_Table = new ListView (strategy);

			_Table.HorizontalOptions = LayoutOptions.Fill;
			_Table.VerticalOptions = LayoutOptions.Fill;
			_Table.SeparatorVisibility = SeparatorVisibility.None;

			_Table.SetAppThemeColor (ListView.SeparatorColorProperty, AppColors.ListSeperator, AppColors.ListSeperatorDark);
			_Table.SetAppThemeColor (ListView.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);

			_Header.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.ListHeaderBackground, AppColors.ListHeaderBackgroundDark);

			this.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

			// With the header, the header occupies row 0 and the table row 1; without it, the
			// table sits alone in row 0.
			if (includeHeader) {
				this.Add (_Header, 0, 0);
				this.Add (_Table, 0, 1);
			} else {
				this.Add (_Table, 0, 0);
			}

			this.HorizontalOptions = LayoutOptions.Fill;
			this.VerticalOptions = LayoutOptions.Fill;
		}

		public virtual void LoadDataList ()
		{
			MainThread.BeginInvokeOnMainThread (() => {
				_Table.BeginRefresh ();
			});

			// The returned task is not awaited, so LoadDataList returns before the data arrives.
			this.LoadDataListAsync ();
		}

		public virtual async Task LoadDataListAsync ()
		{
			// The table is cleared first so old rows disappear while the task is pending.
			_Table.ItemsSource = new ObservableList<T> ();

			try {
				ObservableList<T> TableData = new ObservableList<T>();
				foreach (T d in await _AsyncAction) 
				{
					TableData.Add (d);
				}

				_Table.ItemsSource = TableData;
			} catch (Exception ex) { }

			// EndRefresh runs whether the load succeeded or threw.
			await MainThread.InvokeOnMainThreadAsync (_Table.EndRefresh);
		}

		public virtual void ReloadDataList ()
		{
			LoadDataList ();
		}

	}
}
