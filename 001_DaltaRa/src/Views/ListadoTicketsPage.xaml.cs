/*
 * Shows the tickets for the logged-in user's rut, fetched from the server with a POST and bound to
 * the list. The list reloads on pull-to-refresh and whenever a NuevoTicketPage sends
 * "RefrescarTickets". Selecting a row or tapping its view button opens a TicketPage for that
 * ticket. The new-ticket button is made visible only when the user has an attribute named "tramo",
 * compared case-insensitively.
 */
using DaltaRa.Manager;
using DaltaRa.StaticValues;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListadoTicketsPage : ContentPage
    {
        private RespuestaLoginClass usuario;
        public ListadoTicketsPage(RespuestaLoginClass usuario)
        {
            InitializeComponent();
            this.usuario = usuario;
            // If atributos is null, the null-conditional makes the comparison false, so the button
            // keeps its XAML visibility.
            if (usuario.loginUserInfo.atributos?.Count > 0)
            {
                if (usuario.loginUserInfo.atributos.Find(a => a.nombre.ToLower().Equals("tramo")) != null)
                    nuevoTicketButton.IsVisible = true;
            }
            consultarTickets();
            Command refreshCommand = new Command(consultarTickets);
            listaTickets.RefreshCommand = refreshCommand;
            // Reloads the list after a ticket is created on NuevoTicketPage, which sends this
            // message.
            MessagingCenter.Subscribe<NuevoTicketPage>(this, "RefrescarTickets", (sender1) =>
            {
                consultarTickets();
            });
        }

        private async void consultarTickets()
        {
            // Stops the pull-to-refresh spinner at once; ProgressDialog shows progress during the
            // request instead.
            listaTickets.IsRefreshing = false;
            JObject infoConsulta = new JObject();
            infoConsulta.Add("rut", usuario.loginUserInfo.rut);

            ProgressDialog.IsVisible = true;
            RespuestaServer respuesta = await ServerClient.OperarMetodoPost(StaticData.API_CASINO + "Ticket/GetAllForRut", infoConsulta.ToString());
            ProgressDialog.IsVisible = false;

            // On any non-OK status the previous ItemsSource stays as it was. The body must be a
            // JSON object whose "data" holds the ticket array.
            if (respuesta.statusCode == HttpStatusCode.OK)
            {
                JObject resultado = JObject.Parse(respuesta.respuesta);
                List<TicketResponse> vales = JsonConvert.DeserializeObject<List<TicketResponse>>(resultado.GetValue("data").ToString());
                listaTickets.ItemsSource = vales;
            }
        }

        private void nuevoTicketButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new NuevoTicketPage(usuario));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void listaTickets_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                TicketResponse vale = e.SelectedItem as TicketResponse;
                Navigation.PushAsync(new TicketPage(usuario, vale));
            }
            catch { }
        }

        private void verButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Reads the row's ticket from the button's CommandParameter; any exception is
                // swallowed by the empty catch.
                TicketResponse vale = (sender as Button).CommandParameter as TicketResponse;
                Navigation.PushAsync(new TicketPage(usuario, vale));
            }
            catch { }
        }
    }
}
