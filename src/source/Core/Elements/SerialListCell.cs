/*
 * A list row that shows one serial number next to an "X" button, which removes that serial through
 * the bound view model's command with the serial number as its parameter.
 */
using Core;
using Core.Elements;
using ZXing.Net.Maui.Controls;

namespace Core.Elements
{
	public class SerialListCell : ViewCell
	{
		DataListCellLabel serialCol;
		DialogButton removeBtn;

		public SerialListCell() : base()
		{
			DataListCellGrid layout = new DataListCellGrid()
			{
				RowDefinitions = new RowDefinitionCollection()
				{
                    new RowDefinition() { Height = 50 }
                },
				ColumnDefinitions = new ColumnDefinitionCollection()
				{
                    new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition(){ Width = new GridLength(.2, GridUnitType.Star) },
                }
			};
			serialCol = new DataListCellLabel
			{
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill
            };
			serialCol.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
			serialCol.SetBinding(ClassIdProperty, "SVM.SerialNumber");
			serialCol.Padding = new Thickness(10, 0, 0, 0);
			layout.Add(serialCol, 0, 0);

			removeBtn = new DialogButton("X")
			{
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				CornerRadius = 0,
                BackgroundColor=AppColors.ZenBlueGray,
                TextColor = AppColors.ButtonText
            };
			layout.Add(removeBtn, 1, 0);

            View = layout;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			// A direct cast, so a binding context of another type throws; a null context, when the
			// row is unbound, is skipped.
			var svm = (SerialViewModelContainer)BindingContext;

			if (svm != null)
			{
				// Text, parameter and command are set on the main thread, because recycled rows
				// can rebind from other threads.
				MainThread.BeginInvokeOnMainThread(() =>
				{
					serialCol.Text = svm.SVM.SerialNumber;
					removeBtn.CommandParameter = svm.SVM.SerialNumber;
					removeBtn.Command = svm.SVM.RemoveSerialCommand;
				});
			}
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
		}
    }
}
