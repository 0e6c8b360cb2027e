using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BriteDex.Helpers;
using BriteDex.Models.CompleteModels;
using BriteDex.Controls;
using System.Timers;
using BriteDex.Services;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserTicketListPage : ContentPage
    {
        private DataTemplate CreateTicketItemTemplate()
        {
            // The factory runs once per realized cell, so every cell gets its own grid, labels and
            // icon.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    Padding = new Thickness(0, 0, 0, 12.5)
                };
                // Five equal rows, one per caption/value pair added below; a sixth pair needs a
                // sixth row here and a larger icon row span.
                for (int row = 0; row < 5; row++)
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

                AddTicketRow(grid, 0, "AbbonamentoString", "Abbonamento");
                AddTicketRow(grid, 1, "StatusString", "Status");
                AddTicketRow(grid, 2, "TransitiDisponibiliString", "TransitiDisponibili");
                AddTicketRow(grid, 3, "TipoString", "Tipo");
                AddTicketRow(grid, 4, "ValiditaString", "Validita");

                // InputTransparent lets taps pass through the icon to the list cell instead of
                // stopping at the button.
                var iconButton = new CustomButtonFontSize
                {
                    InputTransparent = true,
                    Text = "\uE809",
                    FontFamily = FindResource<string>("IconFont"),
                    FontSize = 10,
                    WidthRequest = 44,
                    HeightRequest = 44,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 10),
                    CornerRadius = 22,
                    BackgroundColor = FindResource<Color>("DarkPrimary"),
                    TextColor = Color.White
                };
                // Spans all five rows of the 50-wide second column so the icon stays vertically
                // centred beside the whole entry.
                Grid.SetRowSpan(iconButton, 5);
                Grid.SetColumn(iconButton, 1);
                grid.Children.Add(iconButton);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Bindings resolve against the cell's BindingContext, so both paths must name properties
        /// of the list item.
        /// </summary>
        private void AddTicketRow(Grid grid, int row, string captionPath, string valuePath)
        {
            var rowLayout = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, 0),
                HeightRequest = 20,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(rowLayout, row);
            Grid.SetColumn(rowLayout, 0);

            var caption = new CustomLabelFontSize
            {
                FontFamily = FindResource<string>("HKBold"),
                FontSize = 13,
                TextColor = Color.White,
                Opacity = 0.4,
                VerticalTextAlignment = TextAlignment.End
            };
            caption.SetBinding(Label.TextProperty, captionPath);
            rowLayout.Children.Add(caption);

            var value = new CustomLabelFontSize
            {
                FontFamily = FindResource<string>("HKBold"),
                FontSize = 15,
                TextColor = Color.White
            };
            value.SetBinding(Label.TextProperty, valuePath);
            rowLayout.Children.Add(value);

            grid.Children.Add(rowLayout);
        }

        private T FindResource<T>(string key)
        {
            // Page resources win over application resources for the same key.
            if (Resources != null && Resources.TryGetValue(key, out var resource))
                return (T)resource;
            // The application dictionary indexer throws for an unknown key, and either cast throws
            // if the stored value is not a T.
            return (T)Application.Current.Resources[key];
        }
    }
}
