/*
 * Builds a horizontal row of digit columns for entering a whole number from 0 up to a maximum. The
 * constructor creates one NumberPickerDigit per decimal digit of the maximum and wires its arrow
 * images to step only that digit by one, with no carry into neighbouring columns. Value is read by
 * joining the digit texts and parsing them, and written by zero-padding the number across the
 * columns. After each step, AdjustValue caps the whole value at the maximum.
 */
namespace Core.Elements
{
    public class NumberPicker : StackLayout
    {
        int _MaxValue;
        NumberPickerDigit[] _Digits;

        public int Value
        {
            get { return GetValue(); }
            set { SetValue(value); }
        }

        public int MaxValue { get { return _MaxValue; } }

        public NumberPicker(int maxValue)
        {
            _MaxValue = maxValue;

            // The column count is the digit count of maxValue; for 250 that is 3 columns, covering
            // 000 to 250.
            int slots = maxValue.ToString().Length;
            _Digits = new NumberPickerDigit[slots];

            for (int i = 0; i < slots; i++)
            {
                string identifier = "Arrow" + i;
                NumberPickerDigit digit = new NumberPickerDigit(identifier);

                digit.UpArrow.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    NumberOfTapsRequired = 1,
                    Command = new Command(() =>
                    {
                        int val = int.Parse(digit.Digit.Text);
                        // Up stops at 9 and down stops at 0, with no wrapping.
                        if (val != 9)
                        {
                            digit.Digit.Text = (val + 1).ToString();
                            AdjustValue();
                        }
                    })
                });

                digit.DownArrow.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    NumberOfTapsRequired = 1,
                    Command = new Command(() =>
                    {
                        int val = int.Parse(digit.Digit.Text);
                        if (val != 0)
                        {
                            digit.Digit.Text = (val - 1).ToString();
                            AdjustValue();
                        }
                    })
                });

                Children.Add(digit);
            }

            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
        }

        private int GetValue()
        {
            string val = "";
            for (int i = 0; i < Children.Count; i++)
            {
                NumberPickerDigit digit = (NumberPickerDigit)Children[i];
                val += digit.Digit.Text;
            }
            // Digit texts are joined in column order, e.g. "0","2","5" gives "025", which parses
            // to 25.
            return int.Parse(val);
        }

        private void SetValue(int value)
        {
            string newValue = value.ToString();
            // Left zero-padding fills unused leading columns, e.g. 7 with 3 columns becomes "007";
            // only as many characters as there are columns are written.
            newValue = newValue.PadLeft(Children.Count, '0');

            for (int i = 0; i < Children.Count; i++)
            {
                NumberPickerDigit digit = (NumberPickerDigit)Children[i];
                try
                {
                    digit.Digit.Text = newValue[i].ToString();
                }
                catch (IndexOutOfRangeException)
                {
                    digit.Digit.Text = "0";
                }
            }
        }

        private void AdjustValue()
        {
            // Example with maxValue 250: raising the hundreds digit of 240 gives 340, which is
            // reset to 250.
            if (GetValue() > _MaxValue)
            {
                SetValue(_MaxValue);
            }
        }
    }
}
