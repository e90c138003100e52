using Core.TelriLia;

namespace Core.Elements;
class ZenSwipeView : SwipeView
{
    public SwipeItems SwipeItems => swipeItems;

    private SwipeItems swipeItems = new SwipeItems();

    public ZenSwipeView(string bindingId)
    {
        this.SetAppThemeColor(VisualElement.BackgroundColorProperty, EvteDex.PageBackground, EvteDex.PageBackgroundDark);

        HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Fill;
        VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Fill;

        swipeItems.Mode = SwipeMode.Reveal;
        swipeItems.SwipeBehaviorOnInvoked = SwipeBehaviorOnInvoked.Close;
    }

    public void SetSwipeItems()
    {          
        this.LeftItems = swipeItems;
    }

    public void AddEditSwipeItem(EventHandler<EventArgs> eventHandler, string bindingPath)
    {
        LeftSwipeItemGrid swipeGrid = new LeftSwipeItemGrid(EvteDex.SaveButtonBackground);
        swipeGrid.AddRow(75, GridUnitType.Absolute);
        swipeGrid.AddColumn(75, GridUnitType.Absolute);

        GridLabel swipeicon = new GridLabel("\uE3C9");
        swipeicon.SetBackgroundColor(EvteDex.SaveButtonBackground);
        swipeicon.SetFontFamily("GoogleIcons");
        swipeicon.SetFontSize(30);
        swipeicon.SetLayoutOptions(Microsoft.Maui.Controls.LayoutOptions.Center, Microsoft.Maui.Controls.LayoutOptions.Center);

        GridLabel swipeLabel = new GridLabel(ZenStrings.Edit.ToUpper());
        swipeLabel.SetBackgroundColor(EvteDex.SaveButtonBackground);
        swipeLabel.SetFontSize(15);
        swipeLabel.SetFontAttributes(FontAttributes.Bold);
        swipeLabel.SetLayoutOptions(Microsoft.Maui.Controls.LayoutOptions.Center, Microsoft.Maui.Controls.LayoutOptions.End); 

        swipeGrid.AddSwipeItem(swipeicon,0,0,1,1);
        swipeGrid.AddSwipeItem(swipeLabel,0,0,1,1);

        StackLayout stackLayout = new StackLayout();
        stackLayout.HorizontalOptions =  Microsoft.Maui.Controls.LayoutOptions.Fill;
        stackLayout.VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Fill;
        stackLayout.Children.Add(swipeGrid);
        stackLayout.SetAppThemeColor(VisualElement.BackgroundColorProperty, EvteDex.PageBackground, EvteDex.PageBackgroundDark);

        SwipeItemView editItemView = new SwipeItemView
        {
            Content = stackLayout
        };

        editItemView.Invoked +=eventHandler;
        editItemView.SetBinding(SwipeItemView.CommandParameterProperty, bindingPath);
        SwipeItems.Add(editItemView);
    }

    public void AddDeleteSwipeItem(EventHandler<EventArgs> eventHandler, string bindingPath)
    {
         LeftSwipeItemGrid swipeGrid = new LeftSwipeItemGrid(EvteDex.CancelButtonBackground);
        swipeGrid.AddRow(75, GridUnitType.Absolute);
        swipeGrid.AddColumn(75, GridUnitType.Absolute);

        GridLabel swipeicon = new GridLabel("\uE872");
        swipeicon.SetBackgroundColor(EvteDex.CancelButtonBackground);
        swipeicon.SetFontFamily("GoogleIcons");
        swipeicon.SetFontSize(30);
        swipeicon.SetLayoutOptions(Microsoft.Maui.Controls.LayoutOptions.Center, Microsoft.Maui.Controls.LayoutOptions.Center);

        GridLabel swipeLabel = new GridLabel(ZenStrings.Remove.ToUpper());
        swipeLabel.SetBackgroundColor(EvteDex.CancelButtonBackground);
        swipeLabel.SetFontSize(15);
        swipeLabel.SetFontAttributes(FontAttributes.Bold);
        swipeLabel.SetLayoutOptions(Microsoft.Maui.Controls.LayoutOptions.Center, Microsoft.Maui.Controls.LayoutOptions.End); 

        swipeGrid.AddSwipeItem(swipeicon,0,0,1,1);
        swipeGrid.AddSwipeItem(swipeLabel,0,0,1,1);

        StackLayout stackLayout = new StackLayout();
        stackLayout.HorizontalOptions =  Microsoft.Maui.Controls.LayoutOptions.Fill;
        stackLayout.VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Fill;
        stackLayout.Children.Add(swipeGrid);
        stackLayout.SetAppThemeColor(VisualElement.BackgroundColorProperty, EvteDex.PageBackground, EvteDex.PageBackgroundDark);

        SwipeItemView deleteItemView = new SwipeItemView
        {
            Content = stackLayout
        };
        
        deleteItemView.Invoked +=eventHandler;
        deleteItemView.SetBinding(SwipeItemView.CommandParameterProperty, bindingPath);
        SwipeItems.Add(deleteItemView);
    }
}
