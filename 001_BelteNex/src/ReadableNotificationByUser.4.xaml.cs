using Newtonsoft.Json;
using BelteNex.Helpers;
using BelteNex.Manager;
using BelteNex.Model;
using BelteNex.Model.Data;
using BelteNex.Model.Data.Response;
using BelteNex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
	public partial class ReadableNotificationByUser : ContentPage
	{
		/// <summary>
		/// Builds the row template for the criteria list; each row is a ViewCell wrapping a one-row
		/// grid of name, colon and value.
		/// </summary>
		private static DataTemplate CreateCriteriaTemplate()
		{
			return new DataTemplate(() =>
			{
				var grid = new Grid
				{
					Padding = new Thickness(5),
					VerticalOptions = LayoutOptions.Center
				};
				// Star columns split the width left after the fixed 4 and 30 columns 2:3; for
				// example, 300 wide minus 10 padding minus 34 leaves 256, giving 102.4 and 153.6.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

				var nameLabel = new Label
				{
					FontFamily = "AtrikBold",
					Margin = new Thickness(10, 0, 0, 0),
					VerticalOptions = LayoutOptions.Center,
					FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
					FontAttributes = FontAttributes.Bold,
					HorizontalTextAlignment = TextAlignment.Start,
					TextColor = Color.Black
				};
				// Binding is by property name string, so renaming "critName" on the bound item
				// leaves the label empty with no compile error.
				nameLabel.SetBinding(Label.TextProperty, "critName");
				Grid.SetRow(nameLabel, 0);
				Grid.SetColumnSpan(nameLabel, 2);
				grid.Children.Add(nameLabel);

				var separatorLabel = new Label
				{
					FontFamily = "AtrikBold",
					Text = ":",
					Margin = new Thickness(4, 0, 0, 0),
					FontSize = 10,
					VerticalOptions = LayoutOptions.Center,
					FontAttributes = FontAttributes.Bold,
					HorizontalTextAlignment = TextAlignment.Start,
					TextColor = Color.Black
				};
				Grid.SetRow(separatorLabel, 0);
				Grid.SetColumn(separatorLabel, 1);
				Grid.SetColumnSpan(separatorLabel, 2);
				grid.Children.Add(separatorLabel);

				var valueLabel = new Label
				{
					FontFamily = "AtrikRegular",
					VerticalOptions = LayoutOptions.Center,
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					TextColor = Color.Black
				};
				// "Value" must match the bound item's property name exactly, including case.
				valueLabel.SetBinding(Label.TextProperty, "Value");
				Grid.SetRow(valueLabel, 0);
				Grid.SetColumn(valueLabel, 2);
				Grid.SetColumnSpan(valueLabel, 5);
				grid.Children.Add(valueLabel);

				return new ViewCell { View = grid };
			});
		}
	}
}
