/*
 * Chooses the app's first page at startup, reacts to push notification events, and handles MSAL
 * sign-in along with a Graph client that supplies the signed-in user's profile. The constructor
 * builds the shared PCA and then calls EnviarLogin, which compares any cached account with the
 * stored user info to pick the intro page, MasterPage or the public page. It then subscribes
 * handlers that read "funcionalidad" and "link" from each notification payload and pass them to
 * ISaveAndLoad. SignIn gets a token, then InitializeGraphClientAsync builds GraphClient and
 * GetUserInfo fills the bindable profile properties. LoginValid, SignIn, SignOut and
 * InitializeGraphClientAsync all use the PCA built in the constructor.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Plugin.FirebasePushNotification;
using DaltaRa.Manager;
using DaltaRa.Structure;
using DaltaRa.StaticValues;
using DaltaRa.Views;
using Microsoft.Identity.Client;
using System.Linq;
using Microsoft.Graph;
using System.Threading.Tasks;
using System.Reflection;
using System.Net.Http.Headers;
using System.Net.Http;
using Syncfusion.Licensing;

namespace DaltaRa
{
    public partial class App : Application, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Used only when SignIn falls back to interactive login, so it must be set before that
        /// point to give the login UI a parent.
        /// </summary>
        public static object AuthUIParent = null;
        /// <summary>
        /// Read once in the constructor, so it takes effect only if it is set before App is
        /// created.
        /// </summary>
        public static string iOSKeychainSecurityGroup = null;
        public static IPublicClientApplication PCA = null;
        public static GraphServiceClient GraphClient = null;
        /// <summary>
        /// Guards OnNotificationOpened so that repeated open events within three seconds are
        /// handled only once.
        /// </summary>
        bool notificationOpened = false;
        bool isSignedIn = false;
        string userName;
        string userEmail;
        ImageSource userPhoto;
        /// <summary>
        /// Splitting on spaces turns the single scope string into a one-element array, which is the
        /// form the MSAL token calls expect.
        /// </summary>
        private readonly string[] Scopes = "api://YOUR_API_APP_ID/access_as_user".Split(' ');

        public bool IsSignedIn
        {
            get { return this.isSignedIn; }
            // Raises both names because IsSignedOut has no setter of its own, and bindings to it
            // refresh only through this notification.
            set
            {
                this.isSignedIn = value;
                this.OnPropertyChanged("IsSignedIn");
                this.OnPropertyChanged("IsSignedOut");
            }
        }

        public bool IsSignedOut
        {
            get { return !this.isSignedIn; }
        }

        public string UserName
        {
            get { return this.userName; }
            set
            {
                this.userName = value;
                this.OnPropertyChanged("UserName");
            }
        }

        public string UserEmail
        {
            get { return this.userEmail; }
            set
            {
                this.userEmail = value;
                this.OnPropertyChanged("UserEmail");
            }
        }

        public ImageSource UserPhoto
        {
            get { return this.userPhoto; }
            set
            {
                this.userPhoto = value;
                this.OnPropertyChanged("UserPhoto");
            }
        }
        public App()
        {
            // InitializeComponent runs before anything else so that the XAML resources exist
            // before a MainPage is assigned.
            InitializeComponent();
            try
            {

                var fileIOs = DependencyService.Get<ISaveAndLoad>();
                fileIOs.LogText("Iniciando App");
                SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
                NavigationPage.SetHasNavigationBar(this, false);
                var builder = PublicClientApplicationBuilder.Create("YOUR_CLIENT_APP_ID");
                builder = builder.WithRedirectUri("msauth://com.example.mobile/YOUR_SIGNATURE_HASH");
                // A failure while building is swallowed, which leaves PCA null; later PCA calls
                // then throw and land in their callers' catch blocks.
                try
                {
                    if (!String.IsNullOrEmpty(iOSKeychainSecurityGroup))
                    {
                        builder = builder.WithIosKeychainSecurityGroup(iOSKeychainSecurityGroup);
                    }
                    PCA = builder.Build();
                }
                catch (Exception) { }
                // EnviarLogin is async void, so the constructor does not wait for it and goes on
                // to register the notification handlers while it runs.
                EnviarLogin();

                CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
                {
                    try
                    {
                        var fileiOS = DependencyService.Get<ISaveAndLoad>();
                        fileiOS.LogText("OnNotificationReceived");
                        var funcionalidad = p.Data["funcionalidad"].ToString();
                        var link = p.Data["link"].ToString();
                    }
                    catch (Exception)
                    { }
                };

                // Any missing payload key throws, and the catch drops the whole event, so nothing
                // is stored unless both keys are present.
                CrossFirebasePushNotification.Current.OnNotificationAction += (s, p) =>
                {
                    try
                    {
                        var fileiOS = DependencyService.Get<ISaveAndLoad>();
                        fileiOS.LogText("OnNotificationAction");
                        var funcionalidad = p.Data["funcionalidad"].ToString();
                        var link = p.Data["link"].ToString();

                        fileiOS.SetNotificacion(new Notificacion() { funcionalidad = funcionalidad, link = link });
                    }
                    catch (Exception)
                    { }
                };


                CrossFirebasePushNotification.Current.OnNotificationDeleted += (s, p) =>
                {
                    try
                    {
                        var fileiOS = DependencyService.Get<ISaveAndLoad>();
                        fileiOS.LogText("OnNotificationDeleted");
                        var funcionalidad = p.Data["funcionalidad"].ToString();
                        var link = p.Data["link"].ToString();

                        fileiOS.SetNotificacion(new Notificacion() { funcionalidad = funcionalidad, link = link });
                    }
                    catch (Exception)
                    { }
                };

                CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
                {
                    try
                    {

                        // Example: an open at 0 s is handled and sets the flag, a second open at 1
                        // s is ignored, and an open at 4 s is handled again after the timer has
                        // cleared the flag.
                        if (notificationOpened == false)
                        {
                            notificationOpened = true;

                            var fileiOS = DependencyService.Get<ISaveAndLoad>();
                            fileiOS.LogText("OnNotificationOpened");
                            var funcionalidad = p.Data["funcionalidad"].ToString();
                            var link = p.Data["link"].ToString();

                            fileiOS.SetNotificacion(new Notificacion() { funcionalidad = funcionalidad, link = link });
                            // SetNotificacion stores the values, while this message lets any
                            // subscribed page react to them right away.
                            MessagingCenter.Send<App, Notificacion>(this, "NotificacionAbierta", new Notificacion() { funcionalidad = funcionalidad, link = link });

                            // Returning false from the callback makes the timer fire only once,
                            // three seconds later.
                            Device.StartTimer(new TimeSpan(0, 0, 0, 3), () =>
                            {
                                notificationOpened = false;
                                return false;
                            });
                        }

                    }
                    catch (Exception)
                    {

                    }

                };
            }
            catch (Exception)
            { }
        }


        /// <summary>
        /// Returns the username of the first cached MSAL account, or null when Azure login is off
        /// or any exception occurs. An empty account list makes FirstOrDefault yield null, so the
        /// property access throws and the general catch also returns null.
        /// </summary>
        async Task<string> LoginValid()
        {
            try
            {
                if (!StaticValues.StaticData.AZURE_LOGIN)
                    return null;
                var currentAccounts = await PCA.GetAccountsAsync();
                if (currentAccounts != null)
                    return currentAccounts.FirstOrDefault().Username;
                else return null;
            }
            catch (MsalUiRequiredException ex)
            {
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }

        }
        /// <summary>
        /// Picks the first page. The intro page is shown whenever FileManager.IntroduccionOk() is
        /// false and TIENE_INTRO is true. Otherwise the user reaches MasterPage only when stored
        /// info exists and either Azure login is off or the stored email equals the cached
        /// username. Every other path ends at the public page.
        /// </summary>
        async void EnviarLogin()
        { 
            try
            {
                string login = await LoginValid();
                if (!String.IsNullOrEmpty(login) || StaticValues.StaticData.AZURE_LOGIN == false)
                {
                    var info = FileManager.GetInfoUsuario();
                    if (info != null)
                    {
                        // Equals is an exact, case-sensitive string comparison. For example, a
                        // stored email of "a@x" with login "A@x" fails the check and falls to the
                        // intro or the public page. A null stored email throws here and ends in
                        // the catch below.
                        if (info.loginUserInfo.email.Equals(login) || StaticValues.StaticData.AZURE_LOGIN == false)
                        {
                            if (!FileManager.IntroduccionOk() && StaticValues.StaticData.TIENE_INTRO)
                            {
                                MainPage = new NavigationPage(new IntroduccionPage(info));
                            }
                            else
                            {
                                if (info != null)
                                    MainPage = new NavigationPage(new MasterPage(info));
                                else EnviarLadoPublico();
                            }
                        }
                        else
                        {
                            if (!FileManager.IntroduccionOk() && StaticValues.StaticData.TIENE_INTRO)
                            {
                                MainPage = new NavigationPage(new IntroduccionPage(info));
                            }
                            else EnviarLadoPublico();
                        }
                    }
                    else
                    {
                        if (!FileManager.IntroduccionOk() && StaticValues.StaticData.TIENE_INTRO)
                        {
                            MainPage = new NavigationPage(new IntroduccionPage(info));
                        }
                        else EnviarLadoPublico();
                    }
                }
                else{
                    if (!FileManager.IntroduccionOk() && StaticValues.StaticData.TIENE_INTRO)
                    {
                        MainPage = new NavigationPage(new IntroduccionPage(null));
                    }
                    else EnviarLadoPublico();
                }
            
            }
                catch (Exception ex)
            {
                if (!FileManager.IntroduccionOk() && StaticValues.StaticData.TIENE_INTRO)
                {
                    MainPage = new NavigationPage(new IntroduccionPage(null));
                }
                else EnviarLadoPublico();

            }
        }

        void EnviarLadoPublico()
        {

            if (StaticValues.StaticData.AZURE_LOGIN)
                App.Current.MainPage = new NavigationPage(new PublicMasterPage());
            else
                App.Current.MainPage = new NavigationPage(new PublicMasterPage());
        }
        /// <summary>
        /// Tries a silent token first. If MSAL reports that UI is needed, it falls back to
        /// interactive login. Any other error signs the user out and leaves result null.
        /// InitializeGraphClientAsync runs afterwards in both cases, so the signed-in state
        /// reflects the accounts that remain cached.
        /// </summary>
        public async Task<AuthenticationResult> SignIn()
        {
            AuthenticationResult result = null;
            try
            {
                var currentAccounts = await PCA.GetAccountsAsync();
                result = await PCA.AcquireTokenSilent(Scopes, currentAccounts.FirstOrDefault())
                    .ExecuteAsync();
            }
            catch (MsalUiRequiredException)
            {
                // Only this exception type leads to the interactive prompt; an exception thrown by
                // that prompt is not caught here and propagates to the caller.
                var builder = PCA.AcquireTokenInteractive(Scopes)
                       .WithAuthority("https://owa.example/owa/auth/logon.aspx", true);

                if (AuthUIParent != null)
                {
                    builder = builder.WithParentActivityOrWindow(AuthUIParent);
                }
                result = await builder.ExecuteAsync();
            }
            catch (Exception ex)
            {
                await SignOut();
            }
            await InitializeGraphClientAsync ();
            return result;
        }

        /// <summary>
        /// Does nothing when Azure login is off, so the profile properties keep their values in
        /// that case.
        /// </summary>
        public async Task SignOut()
        {
            if (StaticValues.StaticData.AZURE_LOGIN)
            {
                var currentAccounts = await PCA.GetAccountsAsync();
                // Re-reads the account list after each removal instead of iterating the first
                // list, and stops only when MSAL reports no cached accounts left.
                while (currentAccounts.Any())
                {
                    await PCA.RemoveAsync(currentAccounts.First());

                    currentAccounts = await PCA.GetAccountsAsync();

                }
                this.UserPhoto = null;
                this.UserName = string.Empty;
                this.UserEmail = string.Empty;
                this.IsSignedIn = false;
            }
        }

        async Task InitializeGraphClientAsync()
        {
            // Called outside the try, so a failure here propagates to SignIn rather than setting
            // IsSignedIn.
            var currentAccounts = await PCA.GetAccountsAsync();
            
            try
            {
                if (currentAccounts.Count() > 0)
                {
                    // The delegate acquires a token for Graph's own scope silently on every Graph
                    // request, using the account captured when the client was created.
                    GraphClient = new GraphServiceClient(new DelegateAuthenticationProvider(
                      async (requestMessage) =>
                    {
                        var authResult = await PCA.AcquireTokenSilent(new[] { "User.Read" }, currentAccounts.FirstOrDefault())
                            .ExecuteAsync();

                        // Add the access token in the Authorization header of the API request.
                        requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);
                    }));
                    await GetUserInfo();
                    // IsSignedIn becomes true only after the profile loads. If GetUserInfo throws,
                    // it becomes false.
                    this.IsSignedIn = true;
                }
                else
                    this.IsSignedIn = false;
            }
            catch(Exception ex)
            { this.IsSignedIn = false; }
        }

        /// <summary>
        /// Must run after GraphClient is assigned, since it reads through that client. The email
        /// falls back to UserPrincipalName when Mail is null or empty.
        /// </summary>
        async Task GetUserInfo()
        {
            var me = await GraphClient.Me.Request().GetAsync();
            // The photo comes from an embedded resource, not from Graph, and the factory reopens
            // the stream each time the image source loads it.
            this.UserPhoto = ImageSource.FromStream(() => GetUserPhoto());
            this.UserName = me.DisplayName;
            this.UserEmail = string.IsNullOrEmpty(me.Mail) ? me.UserPrincipalName : me.Mail;
        }
        Stream GetUserPhoto()
        {
            // GetManifestResourceStream returns null when no resource has this name, so the image
            // then has no content.
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("AlteNoMas.no-profile-pic.png");
        }
        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
