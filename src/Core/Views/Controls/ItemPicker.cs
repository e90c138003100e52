/*
 * A numeric entry paired with "+" and "-" labels that step its value by one. The constructor
 * places the entry in a 120-unit row beside a column holding both labels and attaches one shared
 * tap recognizer to them. Picker_Modifier tells the two labels apart by their text, plays a short
 * fade, then parses, adjusts and writes back the entry's text.
 */
using Core.Elements;

namespace Core.Views
{
    /// <summary>
    /// A PickerStack object style.
    /// </summary>
    public class ItemPicker : ContentView
    {
        private PickerEntry pickerEntry;
        private Label incrementer, decrementer;

        /// <summary>
        /// The onscreen height of the device.
        /// </summary>
        private double deviceHeight;

        /// <summary>
        /// The onscreen width of the device.
        /// </summary>
        private double deviceWidth;

        private Grid pickerStack;

        public PickerEntry PickerEntry => pickerEntry;

        public Label IncrementButton => incrementer;

        public Label DecrementButton => decrementer;

        /// <summary>
        /// Applied to the entry only when useMaxAmount is passed; otherwise no maximum is set here.
        /// </summary>
        private int pickMax = 999999;

        public ItemPicker(bool includeDecimals = false, bool useMaxAmount = false)
        {
            pickerEntry = new PickerEntry(includeDecimals);
            if (useMaxAmount)
            {
                pickerEntry.Max = pickMax;
            }

            incrementer = new Label
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "+",
                FontSize = 20,
            };
            incrementer.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            incrementer.SetAppThemeColor(BackgroundColorProperty, AppColors.CancelButtonBackground, AppColors.PopupCancelBackgroundDark);

            decrementer = new Label
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "-",
                FontSize = 20
            };
            decrementer.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            decrementer.SetAppThemeColor(BackgroundColorProperty, AppColors.CancelButtonBackground, AppColors.PopupCancelBackgroundDark);

            // Star widths 1 and 0.5 give the entry two thirds and the buttons one third of the
            // width left after the 10-unit spacing; for example, 310 wide leaves 300, split into
            // 200 and 100.
            pickerStack = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(.5, GridUnitType.Star)}
                },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = new GridLength(120, GridUnitType.Absolute)},
                },
                ColumnSpacing = 10
            };

            // Two equal star rows share the 120-unit height minus 10 spacing, so each button is 55
            // high.
            Grid Buttons = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Star)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Star)
                    }
                },
                RowSpacing = 10
            };
            Buttons.Add(incrementer, 0, 0);
            Buttons.Add(decrementer, 0, 1);


            pickerStack.Add(pickerEntry, 0, 0);
            pickerStack.Add(Buttons, 1, 0);

            // One recognizer serves both labels; the handler uses the sender to know which one was
            // tapped.
            TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += Picker_Modifier;
            incrementer.GestureRecognizers.Add(gestureRecognizer);
            decrementer.GestureRecognizers.Add(gestureRecognizer);
            Content = pickerStack;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        private async void Picker_Modifier(object sender, EventArgs e)
        {
            Label button = (Label)sender;
            // The fades are awaited, so the value changes about 100 ms after the tap, once the
            // label has dimmed to 0.75 and come back to full opacity.
            await button.FadeTo(.75, 50, Easing.Linear);
            await button.FadeTo(1, 50, Easing.Linear);
            double pickVal = 0;
            // The branch is chosen by the label text, so changing "+" in the constructor would
            // make every tap decrement.
            if (button.Text == "+")
            {
                try
                {
                    // An empty or whitespace entry steps to 1 instead of failing to parse.
                    if (string.IsNullOrEmpty(pickerEntry.Text) || string.IsNullOrWhiteSpace(pickerEntry.Text))
                    {
                        pickVal = 1;
                        pickerEntry.Text = pickVal.ToString();
                    }
                    else
                    {
                        pickVal = Convert.ToDouble(pickerEntry.Text);
                        pickVal++;
                        pickerEntry.Text = pickVal.ToString();
                    }
                }
                catch (Exception)
                {
                    return;
                }
            }
            else
            {
                // Decrementing an empty entry writes 0, since pickVal is still 0 here.
                if (string.IsNullOrEmpty(pickerEntry.Text) || string.IsNullOrWhiteSpace(pickerEntry.Text))
                {
                    pickerEntry.Text = pickVal.ToString();
                    return;
                }

                // Text that does not parse is left as it is.
                if (!double.TryParse(pickerEntry.Text, out pickVal))
                {
                    return;
                }
                pickVal--;
                // Results below zero are dropped, so "0" stays "0" and "0.5" stays "0.5", while
                // "3" becomes "2".
                if (pickVal >= 0)
                {
                    pickerEntry.Text = pickVal.ToString();
                }
            }
        }
    }
}
