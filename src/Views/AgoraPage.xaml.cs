/*
 * Lets the user pick a court and a date, then opens a detail page for that pair. The court list is
 * loaded through a fresh AgoraViewModel set as the binding context, and the dependency-type picker
 * asks that same view model to reload courts of one type.
 */
using Applicacion.Helpers;
using Applicacion.Models;
using Applicacion.utils;
using Applicacion.ViewModels;
using System;
using Xamarin.Forms;

namespace Applicacion.Views
{
    public partial class AgoraPage : ContentPage
    {
        public AgoraPage()
        {
            InitializeComponent();
        }


        protected override void OnAppearing()
        {
            // An empty court picker means nothing is loaded yet, so a new view model is created;
            // later appearances only register a visit.
            if (claveJuzgado.Items.Count == 0)
            {
                BindingContext = new AgoraViewModel();
            }
            else
            {
                Globales gl = new Globales();
                gl.GBLRegistraVisitaAsync("3", "3", "");
            }

        }


        public async void buscar_Clicked(object sender, EventArgs e)
        {
            if (claveJuzgado.SelectedIndex == -1)
            {
                await DisplayAlert("Error", "Selecciona un juzgado", "Ok");
            }
            else
            {
                var juzgado = (dataRestAgoraJuzgados)claveJuzgado.SelectedItem;
                string fecha = fechaConsulta.Date.ToString("dd/MM/yyyy");
                Button b = (Button)sender;
                // The button stays disabled until PushAsync completes, which keeps repeated taps
                // from pushing duplicate pages.
                b.IsEnabled = false;
                await Navigation.PushAsync(new DetailAgoraPage(juzgado,fecha));

                b.IsEnabled = true;
            }
        }

        private void Reintentar_Clicked(object sender, EventArgs e)
        {
            // Replacing the binding context with a new view model starts loading again from
            // scratch.
            BindingContext = new AgoraViewModel();
        }

        private void refrescar_Clicked(object sender, EventArgs e)
        {
            // If no type is selected, tipoDep is null and the resulting exception is caught, so
            // nothing reloads.
            try {
                var tipoDep = (dataRestAgoraTiposDep)tipoDependencia.SelectedItem;
                AgoraViewModel viewModel = (AgoraViewModel)BindingContext;
                viewModel.cargandoJuzgadosPorTipo(tipoDep.idTipoDependencia);
            }
            catch (Exception)
            {
            }
        }
    }
}
