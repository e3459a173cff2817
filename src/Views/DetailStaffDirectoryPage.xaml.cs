/*
 * Shows one staff member's details: the constructor keeps the given record and binds a new view
 * model to it, and the retry button binds a fresh view model built from that same record.
 */
using System;
using Applicacion.Models;
using Applicacion.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace Applicacion.Views
{
    public partial class DetailStaffDirectoryPage : ContentPage
    {

        /// <summary>
        /// Kept so the retry handler can rebuild the view model.
        /// </summary>
        dataRestPersonal datosPersona;

        public DetailStaffDirectoryPage(dataRestPersonal _datosPersona)
        {
            datosPersona = _datosPersona;
            

            InitializeComponent();

            this.BindingContext = new DetailStaffReleasesViewModel(datosPersona);
        }

        protected override void OnAppearing()
        {
        }

        /// <summary>
        /// Swapping in a new view model reruns its constructor work and rebinds the page.
        /// </summary>
        private void Reintentar_Clicked(object sender, EventArgs e)
        {
            this.BindingContext = new DetailStaffReleasesViewModel(datosPersona);
        }
    }
}
