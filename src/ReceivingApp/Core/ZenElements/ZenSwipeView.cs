/*
 * A swipe view whose left-side actions are collected in one SwipeItems instance. Callers add edit
 * or remove items and call SetSwipeItems so the collection becomes LeftItems. Each item is a
 * coloured 75 by 75 grid holding an icon glyph and an uppercase label, wrapped in a themed stack
 * layout. Its Invoked event goes to the caller's handler, and its CommandParameter is bound to the
 * given path, so the handler can read which bound row was swiped.
 */
using Core.TelriLia;

namespace Core.Elements;
class ZenSwipeView : SwipeView
{
    /// <summary>
    /// This exposes the same instance as the private field. Items added after SetSwipeItems still
    /// land in the collection that is LeftItems.
    /// </summary>
    public SwipeItems SwipeItems => swipeItems;

    private SwipeItems swipeItems = new SwipeItems();

    public ZenSwipeView(string bindingId)
    {
        this.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

        HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Fill;
        VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Fill;

        // In Reveal mode the items stay shown beside the moved content. After an item is invoked,
        // the swipe closes.
        swipeItems.Mode = SwipeMode.Reveal;
        swipeItems.SwipeBehaviorOnInvoked = SwipeBehaviorOnInvoked.Close;
    }

    public void SetSwipeItems()
    {          
        // Until this runs no left items are attached, so any items added are not shown.
        this.LeftItems = swipeItems;
    }

    public void AddEditSwipeItem(EventHandler<EventArgs> eventHandler, string bindingPath)
    {
        LeftSwipeItemGrid swipeGrid = new LeftSwipeItemGrid(AppColors.SaveButtonBackground);
        swipeGrid.AddRow(75, GridUnitType.Absolute);
        swipeGrid.AddColumn(75, GridUnitType.Absolute);

        GridLabel swipeicon = new GridLabel("\uE3C9");
        swipeicon.SetBackgroundColor(AppColors.SaveButtonBackground);
        swipeicon.SetFontFamily("GoogleIcons");
        swipeicon.SetFontSize(30);
        swipeicon.SetLayoutOptions(Microsoft.Maui.Controls.LayoutOptions.Center, Microsoft.Maui.Controls.LayoutOptions.Center);

        GridLabel swipeLabel = new GridLabel(ZenStrings.Edit.ToUpper());
        swipeLabel.SetBackgroundColor(AppColors.SaveButtonBackground);
        swipeLabel.SetFontSize(15);
        swipeLabel.SetFontAttributes(FontAttributes.Bold);
        swipeLabel.SetLayoutOptions(Microsoft.Maui.Controls.LayoutOptions.Center, Microsoft.Maui.Controls.LayoutOptions.End); 

        // The icon and label share cell 0,0. The icon is centred and the label is aligned to End,
        // so the text sits at the bottom of the 75 unit cell, below the icon.
        swipeGrid.AddSwipeItem(swipeicon,0,0,1,1);
        swipeGrid.AddSwipeItem(swipeLabel,0,0,1,1);

        StackLayout stackLayout = new StackLayout();
        stackLayout.HorizontalOptions =  Microsoft.Maui.Controls.LayoutOptions.Fill;
        stackLayout.VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Fill;
        stackLayout.Children.Add(swipeGrid);
        stackLayout.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

        SwipeItemView editItemView = new SwipeItemView
        {
            Content = stackLayout
        };

        editItemView.Invoked +=eventHandler;
        // The path resolves against the item's binding context. The handler receives the
        // SwipeItemView as sender and can read the bound value from its CommandParameter.
        editItemView.SetBinding(SwipeItemView.CommandParameterProperty, bindingPath);
        SwipeItems.Add(editItemView);
    }

    public void AddDeleteSwipeItem(EventHandler<EventArgs> eventHandler, string bindingPath)
    {
         // Built the same way as the edit item, but with the cancel colour, a different glyph and
         // the Remove label.
         LeftSwipeItemGrid swipeGrid = new LeftSwipeItemGrid(AppColors.CancelButtonBackground);
        swipeGrid.AddRow(75, GridUnitType.Absolute);
        swipeGrid.AddColumn(75, GridUnitType.Absolute);

        GridLabel swipeicon = new GridLabel("\uE872");
        swipeicon.SetBackgroundColor(AppColors.CancelButtonBackground);
        swipeicon.SetFontFamily("GoogleIcons");
        swipeicon.SetFontSize(30);
        swipeicon.SetLayoutOptions(Microsoft.Maui.Controls.LayoutOptions.Center, Microsoft.Maui.Controls.LayoutOptions.Center);

        GridLabel swipeLabel = new GridLabel(ZenStrings.Remove.ToUpper());
        swipeLabel.SetBackgroundColor(AppColors.CancelButtonBackground);
        swipeLabel.SetFontSize(15);
        swipeLabel.SetFontAttributes(FontAttributes.Bold);
        swipeLabel.SetLayoutOptions(Microsoft.Maui.Controls.LayoutOptions.Center, Microsoft.Maui.Controls.LayoutOptions.End); 

        swipeGrid.AddSwipeItem(swipeicon,0,0,1,1);
        swipeGrid.AddSwipeItem(swipeLabel,0,0,1,1);

        StackLayout stackLayout = new StackLayout();
        stackLayout.HorizontalOptions =  Microsoft.Maui.Controls.LayoutOptions.Fill;
        stackLayout.VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Fill;
        stackLayout.Children.Add(swipeGrid);
        stackLayout.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

        SwipeItemView deleteItemView = new SwipeItemView
        {
            Content = stackLayout
        };
        
        deleteItemView.Invoked +=eventHandler;
        deleteItemView.SetBinding(SwipeItemView.CommandParameterProperty, bindingPath);
        SwipeItems.Add(deleteItemView);
    }
}
