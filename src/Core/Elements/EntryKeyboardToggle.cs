/*
 * A search bar that can forward its Unfocused event to a handler given at construction. With no
 * handler, nothing is subscribed.
 */
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using System;

namespace Core.Classes
{
    public class EntryKeyboardToggle : SearchBar
    {
        public EntryKeyboardToggle(EventHandler unfocusEvent = null)
        {
            AddUnfocusEvent(this, unfocusEvent);
        }

        private void AddUnfocusEvent(EntryKeyboardToggle entry, EventHandler unfocusEvent = null)
        {
            if (unfocusEvent != null)
            {
                // The wrapping lambda is not stored anywhere, so this subscription cannot be
                // removed later and stays for the life of the control.
                entry.Unfocused += (sender, e) => { unfocusEvent(sender, e); };
            }

            return;
        }
    }
}
