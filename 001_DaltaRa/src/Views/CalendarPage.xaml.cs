/*
 * Shows a month calendar of events fetched from the server for one content id, with month and year
 * pickers and a toolbar profile icon. Both constructors set up the calendar, pickers and
 * pull-to-refresh. The id-taking constructor loads events at once. The single-argument one starts
 * from id 85 and waits for a "Load" message: seven seconds later it looks up the bottom-menu entry
 * with funcionalidad 30, takes its link as the content id, then loads events. Every reload goes
 * through SetEventos, which asks GetEventosAsync for the selected month and year and rebuilds the
 * calendar's events and colors from the reply.
 */
using Refractored.XamForms.PullToRefresh;
using DaltaRa.Controls;
using DaltaRa.Manager;
using DaltaRa.StaticValues;
using System;
using System.Collections.Generic;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DaltaRa.Resources;
using Xamarin.Plugin.Calendar.Controls;
using Xamarin.Plugin.Calendar.Models;
using System.Net.Http;
using DaltaRa.Structure;
using Syncfusion.SfCalendar.XForms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Globalization;

namespace DaltaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarPage : ContentPage
    {
        RespuestaLoginClass usuario;
        /// <summary>
        /// Content id placed in the events URL; later replaced by the menu link once the
        /// bottom-menu lookup succeeds.
        /// </summary>
        int contenidoId;
        public bool isPresented = false;
        /// <summary>
        /// Set only after the bottom-menu request returns OK, so later "Load" messages skip the
        /// lookup; after a failed request the next message tries again.
        /// </summary>
        bool cargado = false;
        

        List<string> listaMeses = new List<string>();
        List<string> listaAnios = new List<string>();

        public CalendarPage(RespuestaLoginClass usuario)
        {
            // Used when no content id is given: starts with 85 and does not load events until the
            // "Load" message, a refresh or a picker change arrives.
            InitializeComponent();
            this.usuario = usuario;
            contenidoId = 85;
            if (Device.RuntimePlatform == Device.iOS)
            {
                Title = AppResources.calendario;
            }
            calendar.SelectedDate = DateTime.Now;
            FechaText.Text = DateTime.Now.ToString("dddd dd MMMM");
            SetPickers();
            calendar.Culture = new CultureInfo("es-CL");

            setPhoto();

            
                Command commandRefresh = new Command(OnRefresh);
                this.refreshView.RefreshCommand = commandRefresh;

                MessagingCenter.Subscribe<PortadaPage>(this, "Load", (sender) =>
                {
                    if (!cargado) {
                        // The lookup runs once, seven seconds after the message, on the main
                        // thread; returning false keeps the timer from repeating.
                        Device.StartTimer(TimeSpan.FromSeconds(7), () =>
                        {
                           
                            Device.BeginInvokeOnMainThread(delegate
                            {
                                GetFuncionesMenuInferior();
                            });

                            return false;
                        });
                    }
                });

            // Lets the profile page ask for the toolbar photo to be reloaded after it changes.
            MessagingCenter.Subscribe<ProfilePage>(this, "ReloadImage", (sender) =>
            {
                setPhoto();
            });

            
        }

        /// <summary>
        /// Rereads the stored user and sets the toolbar icon. Only Android downloads the photo and
        /// turns the bytes into a round icon through the platform service; a failed download, or no
        /// photo at all, falls back to "user_icon". On other platforms a user with a photo leaves
        /// the icon unchanged.
        /// </summary>
        private async void setPhoto()
        {
            usuario = FileManager.GetInfoUsuario();
            if (!string.IsNullOrEmpty(usuario?.loginUserInfo?.foto))
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    try
                    {
                        using (HttpClient httpClient = new HttpClient())
                        {
                            byte[] _imageData = await httpClient.GetByteArrayAsync(usuario.loginUserInfo.foto);

                            RoundToolbarItem imgProfile = DependencyService.Get<ISaveAndLoad>().setToolBarItem(_imageData);
                            userIcon.IconImageSource = imgProfile.IconImageSource;
                        }
                    }
                    catch (Exception)
                    {
                        userIcon.IconImageSource = "user_icon";
                    }
                }
            }
            else
            {
                userIcon.IconImageSource = "user_icon";
            }
        }

    

        /// <summary>
        /// Opens the calendar for a known content id: the profile icon is disabled and events load
        /// straight away. No message subscriptions or photo loading are set up here.
        /// </summary>
        public CalendarPage(RespuestaLoginClass usuario,int contenidoId)
        {
            InitializeComponent();
            this.usuario = usuario;
            this.contenidoId = contenidoId;
            if (Device.RuntimePlatform == Device.iOS)
            {
                Title = AppResources.calendario;
            }
            calendar.SelectedDate = DateTime.Now;
            FechaText.Text = DateTime.Now.ToString("dddd dd MMMM");
            calendar.Culture = new CultureInfo("es-CL");
            userIcon.IsEnabled = false;
            SetEventos();
            SetPickers();

            Command commandRefresh = new Command(OnRefresh);
            this.refreshView.RefreshCommand = commandRefresh;

            
        }

        public void OnRefresh()
        {
            SetEventos();
        }


       

        private void SetPickers()
        {
            // Handlers are detached while the lists and initial indexes are set, so filling the
            // pickers does not start an events request.
            MonthsPicker.SelectedIndexChanged -= MonthsPicker_SelectedIndexChanged;
            YearsPicker.SelectedIndexChanged -= YearsPicker_SelectedIndexChanged;

            listaMeses = new List<string> { "Enero", "Febrero", "Marzo", "Abril", "Mayo", "Junio", "Julio", "Agosto", "Septiembre", "Octubre", "Noviembre", "Diciembre" };
            // Years run from the current year back through 99 years before it, so index 0 is the
            // current year.
            for (int i = 0; i < 100; i++)
            {
                listaAnios.Add((DateTime.Now.Year - i).ToString());
            }
            YearsPicker.ItemsSource = listaAnios;
            MonthsPicker.ItemsSource = listaMeses;
            YearsPicker.SelectedIndex = 0;
            // Months are zero-based in the list: month 3 gives index 2, "Marzo".
            MonthsPicker.SelectedIndex = DateTime.Now.Month - 1;

            MonthButton.Text = MonthsPicker.SelectedItem.ToString();
            YearButton.Text = YearsPicker.SelectedItem.ToString();


            MonthsPicker.SelectedIndexChanged += MonthsPicker_SelectedIndexChanged;
            YearsPicker.SelectedIndexChanged += YearsPicker_SelectedIndexChanged;

           

          
           
        }

        /// <summary>
        /// Logs the tap and asks the app, by message, to push a profile page for this user.
        /// </summary>
        private void UserIcon_Clicked(object sender, EventArgs e)
        {
            AppCenterManager.setEvent("Clic Perfil");
            MessagingCenter.Send<Application, Page>(Xamarin.Forms.Application.Current, "PushPage", new ProfilePage(usuario));
        }

        /// <summary>
        /// Shared reload path for the constructor, refresh, pickers and menu lookup. The spinner
        /// and the refresh indicator are cleared whether or not data arrived; a null reply leaves
        /// the calendar as it was.
        /// </summary>
        private async void SetEventos()
        {
            
                ProgressDialog.IsVisible = true;
                RespuestaCalendarioClass respuesta = await GetEventosAsync();
                ProgressDialog.IsVisible = false;
                refreshView.IsRefreshing = false;
                if (respuesta != null)
                {
                    // The reply's single hex color is applied to the calendar parts and to every
                    // appointment, so all events share one color.
                    calendar.DaysTitleColor = Color.FromHex(respuesta.color);
                    calendar.SelectedDateColor = Color.FromHex(respuesta.color);
                    calendar.EventIndicatorColor = Color.FromHex(respuesta.color);
                    calendar.EventIndicatorSelectedColor = Color.FromHex(respuesta.color);
                    calendar.TodayOutlineColor = Color.FromHex(respuesta.color);
                    BindingContext = respuesta;
                    Title = respuesta.titulo;
                    var events = new EventCollection();
                    // Events are grouped under their exact fechaHoraInicio value: two events with
                    // the same start share one list, while different start times on the same day
                    // get separate entries.
                    foreach (Evento evento in respuesta.eventos)
                    {
                        if (events.ContainsKey(evento.fechaHoraInicio))
                        {
                            ((List<CustomCalendarAppointment>)events[evento.fechaHoraInicio]).Add(new CustomCalendarAppointment
                            {
                                StartTime = evento.fechaHoraInicio,
                                EndTime = evento.fechaHoraInicio.AddHours(1),
                                IsAllDay = true,
                                Color = Color.FromHex(respuesta.color),
                                BackgroundColor = Color.FromHex(respuesta.color),
                                Subject = evento.titulo,
                                evento = evento,
                                color = respuesta.color
                            });
                        }
                        else
                        {
                            // Each appointment is flagged all-day and given an end one hour after
                            // its start.
                            events.Add(evento.fechaHoraInicio, new List<CustomCalendarAppointment>
                            {
                                new CustomCalendarAppointment {
                                    StartTime = evento.fechaHoraInicio,
                                    EndTime = evento.fechaHoraInicio.AddHours(1),
                                    IsAllDay = true,
                                    Color = Color.FromHex(respuesta.color),
                                    BackgroundColor = Color.FromHex(respuesta.color),
                                    Subject = evento.titulo,
                                    evento = evento,
                                    color = respuesta.color
                                }
                            });
                        }

                    }
                    calendar.Events = events;
                    DependencyService.Get<IFirebaseAnalyticsService>()?.SetView("Mensaje", Title);

                }
            
        }

        /// <summary>
        /// Requests Eventos/Mobilev2/{contenidoId}/{month}/{year}, taking month and year from
        /// calendar.SelectedDate, or from now if it is still DateTime.MinValue. For example, id 85
        /// with a March selection asks for .../85/3/{year}. A non-OK status returns null without a
        /// message; an exception shows an alert and returns null.
        /// </summary>
        private async System.Threading.Tasks.Task<RespuestaCalendarioClass> GetEventosAsync()
        {
            try
            {
                RespuestaServer resultado = await ServerClient.OperarMetodoGet(StaticData.API_URL + "Eventos/Mobilev2/" + contenidoId + "/" + (calendar.SelectedDate != DateTime.MinValue ? calendar.SelectedDate.Month : DateTime.Now.Month) + "/"+(calendar.SelectedDate != DateTime.MinValue ? calendar.SelectedDate.Year : DateTime.Now.Year));
                if (resultado.statusCode == System.Net.HttpStatusCode.OK)
                {
                    // The body is a JSON object whose "data" member holds the calendar reply.
                    return JsonConvert.DeserializeObject<RespuestaCalendarioClass>(JObject.Parse(resultado.respuesta).GetValue("data").ToString(), StaticData.JSON_SETTINGS);
                }
            }
            catch (Exception e)
            {
                await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
            }
            return null;
        }

        /// <summary>
        /// Fetches the company's bottom-menu functions and looks for the one with funcionalidad 30.
        /// If none is found, contenidoId keeps its current value but events are still loaded. A
        /// non-numeric link makes int.Parse throw, which is caught and shown as the generic alert.
        /// </summary>
        private async void GetFuncionesMenuInferior()
        {
            try
            {
                RespuestaServer respuesta = await ServerClient.OperarMetodoGet(StaticData.API_URL + "Menus/Mobile/Center/Empresa/" + StaticData.ID_EMPRESA);
                if (respuesta.statusCode == HttpStatusCode.OK)
                {
                    cargado = true;

                    MenuInferiorFuncionClass funcion = JsonConvert.DeserializeObject<List<MenuInferiorFuncionClass>>(JObject.Parse(respuesta.respuesta).GetValue("data").ToString(), StaticData.JSON_SETTINGS).Find(f => f.funcionalidad == 30);
                    if (funcion != null)
                    {
                        contenidoId = int.Parse(funcion.link);
                    }
                    SetEventos();

                }
            }
            catch (Exception e)
            {
                await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
            }
        }

        private void calendar_SelectionChanged(object sender, Syncfusion.SfCalendar.XForms.SelectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Updates the button captions from the current picker selections. The picker handlers are
        /// detached during the update so it cannot start a reload, and any exception is ignored.
        /// </summary>
        private void calendar_MonthChanged(object sender, Syncfusion.SfCalendar.XForms.MonthChangedEventArgs e)
        {
            try
            {
                MonthsPicker.SelectedIndexChanged -= MonthsPicker_SelectedIndexChanged;
                YearsPicker.SelectedIndexChanged -= YearsPicker_SelectedIndexChanged;

                MonthButton.Text = MonthsPicker.SelectedItem.ToString();
                YearButton.Text = YearsPicker.SelectedItem.ToString();

                MonthsPicker.SelectedIndexChanged += MonthsPicker_SelectedIndexChanged;
                YearsPicker.SelectedIndexChanged += YearsPicker_SelectedIndexChanged;

            }
            catch (Exception ex)
            {

            }
        }

      

        /// <summary>
        /// Changing either picker reloads events. The request itself still reads month and year
        /// from calendar.SelectedDate.
        /// </summary>
        private void MonthsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetEventos();
        }

        private void YearsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetEventos();
        }

        /// <summary>
        /// The buttons display the picker values; focusing a picker opens its selection list.
        /// </summary>
        private void MonthButton_Clicked(object sender, EventArgs e)
        {
            MonthsPicker.Focus();
        }

        private void YearButton_Clicked(object sender, EventArgs e)
        {
            YearsPicker.Focus();
        }

        protected override void OnAppearing()
        {
            // Reports the view with the user's id, so usuario and its loginUserInfo must be set
            // before the page appears.
            DependencyService.Get<IFirebaseAnalyticsService>()?.SetView("Calendario", usuario.loginUserInfo.userId);
        }
    }
}
