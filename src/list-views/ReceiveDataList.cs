/*
 * Receivable list filtered by a case-insensitive substring match on AltId, swapping the table
 * source between the full collection and a filtered one.
 */
using Core.Classes;
using Core.Helpers;


namespace Core.Elements;

public class ReceiveDataList : DataList<Receivable>
{
    #region Variables

    private ZenObservableCollection<Receivable> _Orders;

    private string _PreviousSearch;

    private bool _Modified;
    #endregion

    #region Constructor

    public ReceiveDataList(ZenObservableCollection<Receivable> receivables) : base(receivables, DataListType.ReceiveDataList)
    {
        _Orders = receivables;
        _PreviousSearch = "";
        _Modified = false;
    }

    #endregion
    public void SearchOrders(string searchTerm)
    {
        searchTerm = searchTerm.ToLower();

        // An empty or repeated term is ignored, so an empty search does not clear the filter; only
        // ClearSearch does that.
        if (searchTerm != "" && searchTerm != _PreviousSearch)
        {
            _PreviousSearch = searchTerm;

            ZenObservableCollection<Receivable> filteredOrders = _Orders.FindAll(orders => orders.AltId.ToLower().Contains(searchTerm));

            // When every order matches, no filter is kept, e.g. a term found in all AltIds
            // restores the full list.
            if (filteredOrders.Count != _Orders.Count)
            {
                _Table.ItemsSource = filteredOrders;
                _Modified = true;
            }
            else
            {
                ClearSearch();
            }

        }
    }

    public void ClearSearch()
    {
        // Resetting _PreviousSearch lets the same term filter again after a clear.
        if (_Modified)
        {
            _Table.ItemsSource = _Orders;
            _Modified = false;
            _PreviousSearch = "";
        }
    }
}
