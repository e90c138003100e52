/*
 * Holds the optional images, labels and overlay rectangle for one item card, which
 * ImprovedItemCard.AddChildren places into its grid; any member left null is simply not shown.
 */
using Core.Elements;
using Microsoft.Maui.Controls.Shapes;

namespace Core;

public class ItemCardDetail
{
    public Microsoft.Maui.Controls.Image ItemCardImage { get; set; }
    public Microsoft.Maui.Controls.Image Checkmark { get; set; }
    public ItemCardLabel Location { get; set; }
    public ItemCardLabel Qty { get; set; }
    public ItemCardLabel Sku { get; set; }
    public ItemCardLabel Description { get; set; }
    public ItemCardLabel Expiration { get; set; }
    public ItemCardLabel Lot { get; set; }
    public ItemCardLabel Serial { get; set; }
    public ItemCardLabel Uom { get; set; }
    public ItemCardLabel ParLevel { get; set; }
    public Microsoft.Maui.Controls.Shapes.Rectangle OpacityBox { get; set; }
}
