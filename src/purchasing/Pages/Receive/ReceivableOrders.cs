/*
 * Holds the receivable list that the receive page's list view binds to; replacing the list goes
 * through the helper's SetProperty so bindings can see the change.
 */
using System.Collections.Generic;
using Core.Helpers;
using Core.Classes;

namespace Core
{
    public class ReceivableOrders : PropertyChangedHelper
    {
        List<Receivable> _receivables = new List<Receivable>();

        public List<Receivable> Receivables
        {
            get { return _receivables; }
            set { SetProperty(ref _receivables, value); }
        }

        public ReceivableOrders()
        {

        }
    }
}
