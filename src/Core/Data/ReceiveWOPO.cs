/*
 * Holds bindable receiving state: supplier, receiving location, receipt, received items and
 * serials, and a view-model list for display. Every setter raises PropertyChanged with its
 * property's name, so replacing a value refreshes bindings, while adding to the plain lists does
 * not. The item and serial lists start empty and ItemListView is created by its field initializer;
 * Supplier, Location and Receipt start null.
 */
using Core.Elements;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Core.Data
{
    public class ReceiveWOPOModel : INotifyPropertyChanged
    {
        private Supplier supplier;
        public Supplier Supplier
        {
            get
            {
                return supplier;
            }
            set
            {
                supplier = value;
                // Names are passed as string literals, so renaming a property means updating the
                // string too.
                OnPropertyChanged("Supplier");
            }
        }

        private InvLocation location;

        public InvLocation Location
        {
            get
            {
                return location;
            }
            set
            {
                location = value;
                OnPropertyChanged("Location");
            }
        }

        private Receipt receipt;

        public Receipt Receipt
        {
            get
            {
                return receipt;
            }
            set
            {
                receipt = value;
                OnPropertyChanged("Receipt");
            }
        }

        /// <summary>
        /// An ObservableCollection, so adding or removing view models raises collection events,
        /// unlike the two plain lists below.
        /// </summary>
        private ObservableCollection<ReceiveNoPOViewModel> itemListView = new ObservableCollection<ReceiveNoPOViewModel>();

        private List<ReceivedNoPoItem> items;

        public List<ReceivedNoPoItem> ReceiveNoPoItems
        {
            get { return items; }
            set
            {
                items = value;
                OnPropertyChanged("ReceiveNoPoItems");
            }
        }

        private List<ReceivedNoPoSerial> serials;

        public List<ReceivedNoPoSerial> ReceiveNoPoSerials
        {
            get { return serials; }
            set
            {
                serials = value;
                OnPropertyChanged("ReceiveNoPoSerials");
            }
        }

        public ObservableCollection<ReceiveNoPOViewModel> ItemListView
        {
            get { return itemListView; }
            set
            {
                itemListView = value;
                OnPropertyChanged("ItemListView");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Goes through the setters, which raise PropertyChanged, though no handler can be attached
        /// during construction.
        /// </summary>
        public ReceiveWOPOModel()
        {
            ReceiveNoPoItems = new List<ReceivedNoPoItem>();
            ReceiveNoPoSerials = new List<ReceivedNoPoSerial>();
        }
    }
}
