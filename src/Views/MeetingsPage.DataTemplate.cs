/*
 * Builds the row template for a list of meetings: each row is a rounded frame holding a two-column
 * grid of bold captions beside values bound to the row's item, and below them a bar with two
 * buttons. Value labels and command parameters bind to fields of the row item, while the button
 * commands bind through listMeetings to commands on that list's BindingContext. Sizes and spacing
 * are picked per device idiom by OnIdiom, and colors come from FindResource, which checks page
 * resources before application resources.
 */
using Xamarin.Forms;

namespace Applicacion.Views
{
    public partial class MeetingsPage : ContentPage
    {
        public DataTemplate LoadDataTemplate()
        {
            // The factory lambda runs for every cell the list creates, so each row gets its own
            // controls and bindings.
            return new DataTemplate(() =>
            {
                var bgFrame = new Frame()
                {
                    CornerRadius = 10
                };
                // The resource must exist and hold a Color, or the lookup or the cast fails when a
                // cell is built.
                bgFrame.BackgroundColor = (Color)FindResource("BgFrame");
                bgFrame.HasShadow = false;
                // Bottom margin separates rows: 10 on phones, 20 on tablets and none on other
                // idioms.
                bgFrame.Margin = OnIdiom(new Thickness(0, 0, 0, 10), new Thickness(0, 0, 0, 20), new Thickness());

                var viewCell = new ViewCell();
                // Column 0 sizes to the widest caption and column 1 takes the remaining width. Of
                // the six auto rows, row 2 gets no child and so collapses to zero height, and row
                // 5 holds the button bar.
                var order = new Grid();
                order.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                order.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                order.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                order.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                order.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                order.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                order.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                order.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // On idioms other than phone and tablet the font size is -1, which leaves the
                // platform default size.
                var nombreLbl = new Label { Text = "Trámite:", FontAttributes = FontAttributes.Bold, FontSize = OnIdiom(16d, 32d, -1d) };
                Grid.SetRow(nombreLbl, 0);
                Grid.SetColumn(nombreLbl, 0);
                order.Children.Add(nombreLbl);
                var nombre = new Label { FontSize = OnIdiom(16d, 32d, -1d) };
                Grid.SetRow(nombre, 0);
                Grid.SetColumn(nombre, 1);
                // A plain binding path resolves against the row's item, here its tramite field.
                nombre.SetBinding(Label.TextProperty, new Binding("tramite"));
                order.Children.Add(nombre);

                var dependenciaLbl = new Label { Text = "Dependencia:", FontAttributes = FontAttributes.Bold, FontSize = OnIdiom(16d, 32d, -1d) };
                Grid.SetRow(dependenciaLbl, 1);
                Grid.SetColumn(dependenciaLbl, 0);
                order.Children.Add(dependenciaLbl);
                var dependencia = new Label { FontSize = OnIdiom(16d, 32d, -1d) };
                Grid.SetRow(dependencia, 1);
                Grid.SetColumn(dependencia, 1);
                dependencia.SetBinding(Label.TextProperty, new Binding("adscripcion"));
                order.Children.Add(dependencia);

                var fechaLbl = new Label { Text = "Fecha:", FontAttributes = FontAttributes.Bold, FontSize = OnIdiom(16d, 32d, -1d) };
                // Rows jump from 1 to 3; because row 2 is empty and auto-sized, no gap appears
                // between Dependencia and Fecha.
                Grid.SetRow(fechaLbl, 3);
                Grid.SetColumn(fechaLbl, 0);
                order.Children.Add(fechaLbl);
                var fecha = new Label { FontSize = OnIdiom(16d, 32d, -1d) };
                Grid.SetRow(fecha, 3);
                Grid.SetColumn(fecha, 1);
                fecha.SetBinding(Label.TextProperty, new Binding("fecha"));
                order.Children.Add(fecha);

                var horaLbl = new Label { Text = "Hora", FontAttributes = FontAttributes.Bold, FontSize = OnIdiom(16d, 32d, -1d) };
                Grid.SetRow(horaLbl, 4);
                Grid.SetColumn(horaLbl, 0);
                order.Children.Add(horaLbl);
                var hora = new Label { FontSize = OnIdiom(16d, 32d, -1d) };
                Grid.SetRow(hora, 4);
                Grid.SetColumn(hora, 1);
                hora.SetBinding(Label.TextProperty, new Binding("hora"));
                order.Children.Add(hora);

                var stackAcciones = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // The button bar spans both columns so it can use the full card width.
                Grid.SetRow(stackAcciones, 5);
                Grid.SetColumn(stackAcciones, 0);
                Grid.SetColumnSpan(stackAcciones, 2);

                var cancelarBtn = new Button
                {
                    CornerRadius = 5,
                    Text = "Cancelar",
                    TextColor = Color.DarkRed,
                    Padding = OnIdiom(new Thickness(10), new Thickness(20), new Thickness()),
                    HeightRequest = OnIdiom(35d, 65d, -1d),
                    FontSize = OnIdiom(12d, 20d, -1d),
                    BackgroundColor = Color.WhiteSmoke,
                    HorizontalOptions = LayoutOptions.Start,
                    BorderColor = Color.DarkRed,
                    BorderWidth = 1
                };
                // Setting Source to listMeetings makes the path resolve against the list's
                // BindingContext. Without it, cancelarCita would be looked up on the row item
                // instead.
                cancelarBtn.SetBinding(Button.CommandProperty, new Binding { Path = "BindingContext.cancelarCita", Source = listMeetings });
                // The parameter comes from the row item, so the shared command receives the id of
                // the meeting whose button was pressed.
                cancelarBtn.SetBinding(Button.CommandParameterProperty, new Binding("id_cita_registro"));
                stackAcciones.Children.Add(cancelarBtn);

                // Its HorizontalOptions of EndAndExpand takes the leftover space and pushes this
                // button to the right, while the cancel button stays at the start.
                var acuseBtn = new Button
                {
                    CornerRadius = 5,
                    BackgroundColor = (Color)FindResource("Secondary"),
                    TextColor = Color.White,
                    Text = "Ver acuse",
                    Padding = OnIdiom(new Thickness(10), new Thickness(20), new Thickness()),
                    HeightRequest = OnIdiom(35d, 65d, -1d),
                    FontSize = OnIdiom(12d, 20d, -1d),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    FontAttributes = FontAttributes.Bold
                };
                acuseBtn.SetBinding(Button.CommandProperty, new Binding { Path = "BindingContext.descargarAcuse", Source = listMeetings });
                // The descargarAcuse command receives this row's ruta_acuse value.
                acuseBtn.SetBinding(Button.CommandParameterProperty, new Binding("ruta_acuse"));
                stackAcciones.Children.Add(acuseBtn);

                order.Children.Add(stackAcciones);
                bgFrame.Content = order;
                viewCell.View = bgFrame;

                return viewCell;
            });
        }

        /// <summary>
        /// Returns phone on phones, tablet on tablets and other on every remaining idiom. It is
        /// evaluated at each call, here when a cell is created.
        /// </summary>
        private static T OnIdiom<T>(T phone, T tablet, T other)
        {
            if (Device.Idiom == TargetIdiom.Phone)
                return phone;
            if (Device.Idiom == TargetIdiom.Tablet)
                return tablet;
            return other;
        }

        /// <summary>
        /// A key found in the page's own resources overrides the same key at application level. If
        /// neither holds the key, the application dictionary indexer throws.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
