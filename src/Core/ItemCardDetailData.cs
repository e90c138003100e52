/*
 * A mutable bag of display values for one item card; nothing here computes or checks them.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Core
{
    public class ItemCardDetailData
    {
        public ImageSource ItemCardImage { get; set; }
        public ImageSource Checkmark { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// Held as text, so callers format the quantity before assigning it.
        /// </summary>
        public string Qty { get; set; }
        public string Sku { get; set; }
        public string Description { get; set; }
        public string Expiration { get; set; }
        public string Lot { get; set; }
        public string Serial { get; set; }
        public string Uom { get; set; }
        public string ParLevel { get; set; }
        public bool ShowOpacityOverlay { get; set; }
        /// <summary>
        /// The only default: the other members start null or false until set.
        /// </summary>
        public double OverlayOpacity { get; set; } = 0.25;
        public Color OverlayColor { get; set; }
    }
}
