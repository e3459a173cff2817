/*
 * Shows detail built from one data object and a date string. The constructor stores both, and each
 * time the page appears a new DetailAgoraViewModel is built from them as the binding context. The
 * retry button rebuilds the view model the same way, and the back button goes up one level in
 * Shell navigation.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Applicacion.Models;
using Xamarin.Essentials;
using Applicacion.ViewModels;
using Newtonsoft.Json.Linq;

namespace Applicacion.Views
{
    public partial class DetailAgoraPage : ContentPage
    {
        dataRestAgoraJuzgados objDataJuzgado;
        string fechaAgora;
        public DetailAgoraPage(dataRestAgoraJuzgados _objDataJuzgado,string _fechaAgora)
        {
            objDataJuzgado = _objDataJuzgado;
            fechaAgora = _fechaAgora;
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            // The view model is rebuilt on every appearance, so any state from an earlier visit is
            // discarded.
            BindingContext = new DetailAgoraViewModel(objDataJuzgado,fechaAgora);
        }
        private async void atras_Clicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("..");
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
        async void mostrarAlerta(string tipo, string mensaje, string boton)
        {
            await this.DisplayAlert(tipo, mensaje, boton);
        }
        private void Reintentar_Clicked(object sender, EventArgs e)
        {
            BindingContext = new DetailAgoraViewModel(objDataJuzgado, fechaAgora);
        }
    }
}
