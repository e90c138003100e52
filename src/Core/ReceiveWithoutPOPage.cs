/*
 * Hosts a carousel whose first child is a padded general receive page, with more pages added once
 * through AddPageCarousel and trimmed back by RemovePages when a general page sends a
 * "removePages" message. A static flag tracks whether the page is on screen. Localized strings are
 * loaded into fields before the title is set from them.
 */
using System;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
namespace Core
{
    public class ReceiveWithoutPOPage : ContentPage
    {
        string mReceiveWithoutPO;
        string mAcceptDelivery;
        string mLeaveScreen;
        string mLeaveScreenMessage;
        string mYes;
        string mNo;
        public CarouselView carousel;
        /// <summary>
        /// Static, so it is shared by every instance; it is true from OnAppearing until
        /// OnDisappearing.
        /// </summary>
        public static bool receivePageOn;

        bool childrenRemoved;
        public bool ChildrenRemoved
        {
            get { return childrenRemoved; }
            set
            {
                if (value == childrenRemoved) return;
                childrenRemoved = value;
            }
        }

        bool childrenAdded;
        public bool ChildrenAdded
        {
            get { return childrenAdded; }
            set
            {
                if (value == childrenAdded) return;
                childrenAdded = value;
            }
        }

        public ReceiveWithoutPOPage()
        {
            On<iOS>().SetUseSafeArea(true);

            // Must run before Title is assigned, because the title reads mReceiveWithoutPO.
            InitLexicon();
            Title = mReceiveWithoutPO;

            carousel = new CarouselView();
            carousel.AddLogicalChild(new ReceiveWithoutPOGeneralPage() { Padding = new Thickness(5, 5, 5, 5) });

            // Any ReceiveWithoutPOGeneralPage sending this message trims this page's carousel.
            MessagingCenter.Subscribe<ReceiveWithoutPOGeneralPage>(this, "removePages", (sender) =>
            {
                RemovePages();
            });

            Command<Type> pop = new Command<System.Type>(async (Type pageType) =>
            {
                Views.Elements.ZenAlert answer = new Views.Elements.ZenAlert(mLeaveScreen, mLeaveScreenMessage, mYes, mNo, true, false);
                await answer.DisplayZenAlert();
                if (answer.Result)
                {
                    {
                        _ = Navigation.PopAsync();
                    }
                }
            });
        }

        void InitLexicon()
        {
            // The lexicon's PURCHASEORDER concept is inserted into the WithoutPO format, and the
            // Receive string plus a space is put in front.
            mReceiveWithoutPO = TelriLia.ZenStrings.Receive + " " + string.Format(TelriLia.ZenStrings.WithoutPO, Lang.Lexicon.GetConcept("PURCHASEORDER", true, true));

            mAcceptDelivery = TelriLia.ZenStrings.AcceptDelivery;
            mLeaveScreen = TelriLia.ZenStrings.LeaveScreen;
            mLeaveScreenMessage = TelriLia.ZenStrings.LeaveScreenMessage;
            mYes = TelriLia.ZenStrings.Yes;
            mNo = TelriLia.ZenStrings.No;
        }

        protected override void OnAppearing()
        {
            receivePageOn = true;
            try
            {
                // Only items pages get RemoveEmptyLine; any exception is swallowed, so appearing
                // still completes.
                foreach (View view in carousel.VisibleViews)
                {
                    if (view.GetType() == typeof(ReceiveWithoutPOItemsPage))
                        ((ReceiveWithoutPOItemsPage)view).RemoveEmptyLine();
                }
            }
            catch (System.Exception)
            {
            }
        }

        public void RemovePages()
        {
            // Starts at the last index and stops before index 0. For example, with 3 views it
            // removes indices 2 and 1 and keeps the first view. An exception ends the loop early.
            int i = carousel.VisibleViews.ToList().Count - 1;

            // A separate list, so removals from the carousel do not shift the indices being
            // walked.
            var newList = carousel.VisibleViews.ToList();

            while (i > 0)
            {
                try
                {
                    View view = newList.ElementAt(i--);
                    carousel.RemoveLogicalChild(view);
                }
                catch (System.Exception)
                {
                    break;
                }
            }
        }

        public void AddPageCarousel(ContentView[] pages)
        {
            // Reads the backing field, so pages are added only on the first call and later calls
            // add nothing.
            if (!childrenAdded)
            {
                foreach (var page in pages)
                {
                    carousel.AddLogicalChild(page);
                }
            }
            // Set even when pages is empty, so a later call with real pages still adds nothing.
            childrenAdded = true;
        }

        protected override void OnDisappearing()
        {
            receivePageOn = false;

            base.OnDisappearing();
        }
    }
}
