/*
 * Shows staff search results by building a ListStaffDirectoryViewModel from the saved search type,
 * assignment and filter, rebuilding it on retry, and opening DetailStaffDirectoryPage for a tapped
 * row or a row button.
 */
using System;
using Applicacion.Models;
using Applicacion.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Applicacion.Views
{
    public partial class ListStaffDirectoryPage : ContentPage
    {
        /// <summary>
        /// Kept so Reintentar_Clicked can rebuild the view model with the same criteria.
        /// </summary>
        private rsTipoBusqueda objTipoBusqueda; 
        private rsAdscripcionBusqueda objAdscripcionBusqueda;
        private String strFiltro;
        public ListStaffDirectoryPage(rsTipoBusqueda _objTipoBusqueda, rsAdscripcionBusqueda _objAdscripcionBusqueda, String _strFiltro)
        {
            objTipoBusqueda = _objTipoBusqueda;
            objAdscripcionBusqueda = _objAdscripcionBusqueda;
            strFiltro = _strFiltro;
            InitializeComponent();
            BindingContext = new ListStaffDirectoryViewModel(objTipoBusqueda, objAdscripcionBusqueda, strFiltro);
        }

        private void Reintentar_Clicked(object sender, EventArgs e)
        {
            // A fresh view model replaces the old binding context.
            BindingContext = new ListStaffDirectoryViewModel(objTipoBusqueda, objAdscripcionBusqueda, strFiltro);
        }

        public async void ListView_ItemTapped(Object sender, ItemTappedEventArgs e)
        {
            // A non-dataRestPersonal item gives null here, which still reaches the detail page.
            var p = e.Item as dataRestPersonal;
            await Navigation.PushAsync(new DetailStaffDirectoryPage(p));
            // Clears the row highlight after navigation starts.
            ListPersonasEncontradas.SelectedItem = null;

        }

        private async void itemButton_Clicked(object sender, EventArgs e) {
            try
            {
                // A wrong parameter type throws and is shown below; null passes through.
                var p = (dataRestPersonal)((Button)sender).CommandParameter;

                await Navigation.PushAsync(new DetailStaffDirectoryPage(p));
            } catch (Exception ex)
            {
                await DisplayAlert("Error: ", ex.Message.ToString(), "Ok");
            }
        }

    }
}
