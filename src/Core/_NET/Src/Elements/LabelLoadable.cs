/*
 * Shows a spinner until an integer-producing task finishes, then replaces it with a label showing
 * the result, or "-" if the task throws. The label and spinner are stacked at the same origin of a
 * relative layout, and only one is visible at a time. LoadLabel starts the wait on a background
 * thread. ReLoadLabel swaps in a new task and shows the spinner again.
 */
using Microsoft.Maui.Controls.Compatibility;

namespace Core.Elements
{
    public class LabelLoadable : ContentView
    {
        private Label _Content;
        private ActivityIndicator _Spinner;
        private readonly RelativeLayout _Layout;
        private Task<int> _AsyncAction;

        public LabelLoadable(Label content, Task<int> action)
        {
            Content = _Layout = new RelativeLayout();
            HorizontalOptions = LayoutOptions.Center;

            _Spinner = new ActivityIndicator { IsRunning = true };
            _Content = content;
            _Spinner.HorizontalOptions = LayoutOptions.Center;
            _Content.HorizontalOptions = LayoutOptions.Center;
            _Content.IsVisible = false;
            _Content.HeightRequest = 40;
            _Content.MinimumWidthRequest = 100;
            _Content.HorizontalTextAlignment = TextAlignment.Center;

            _Layout.Children.Add(_Content, Constraint.Constant(0), Constraint.Constant(0));
            _Layout.Children.Add(_Spinner, Constraint.Constant(0), Constraint.Constant(0));
            _Layout.HorizontalOptions = LayoutOptions.Center;

            _AsyncAction = action;
        }

        public void LoadLabel()
        {
            Task.Run(() => LoadLabelAsync());
        }

        public async Task LoadLabelAsync()
        {
            string strval = "-";
            try
            {
                // Awaiting a task that has already finished yields its stored result again, so
                // getting a fresh value needs a new task passed through ReLoadLabel.
                int val = await _AsyncAction;
                strval = val.ToString();
            }
            catch (Exception) { }

            // UI changes are posted to the main thread because this can run on the thread-pool
            // thread started by LoadLabel.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _Content.Text = strval;
                _Spinner.IsVisible = false;
                _Content.IsVisible = true;
                Padding = new Thickness(12, 0, 0, 0);
            });
        }

        public void ReLoadLabel(Task<int> action)
        {
            _AsyncAction = action;

            MainThread.BeginInvokeOnMainThread(() => 
            {
                _Content.IsVisible = false;
                _Spinner.IsVisible = true;
                Padding = new Thickness(0,0,0,0);
            });

            LoadLabel();
        }
    }
}
