/*
 * Builds the public side menu of a master-detail page from a server menu list, and replaces the
 * whole app page with a logged-in master page when a login message arrives. The constructor checks
 * connectivity first. When online, it shows the recent-news page as the detail and fetches the
 * menu; when offline, it offers to retry or to close the app. Top-level entries become expandable
 * rows with nested child labels. Every row is kept in listaMenu so that opening one collapses the
 * others. Tapping a leaf closes the drawer and, for a non-internal entry with an http link, sends
 * a "PushPage" message carrying a web view page.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DaltaRa.GraphicStructure;
using DaltaRa.Manager;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace DaltaRa.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PublicMasterPage : MasterDetailPage {

		/// <summary>
		/// Holds each top-level row built by AddItem; the tap handlers walk it to collapse every
		/// row except the tapped one.
		/// </summary>
		private List<BottomMenuItem> listaMenu = new List<BottomMenuItem>();

		public PublicMasterPage() {
			InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false);

			// An empty Page fills Detail until CheckInternetConnection sets the news page when the
			// device is online.
			Detail = new Page();
            Title = "Portada";
            CheckInternetConnection();

            // A "LoginOk" message from the news page swaps MainPage on the UI thread: iOS gets the
            // MasterPage directly, and other platforms get it wrapped in a NavigationPage.
            MessagingCenter.Subscribe<PublicNoticiasRecientesPage, RespuestaLoginClass>(this, "LoginOk", (sender1, userInfo) => {
				Device.BeginInvokeOnMainThread(() => {
					if (Device.RuntimePlatform == "iOS") {
						Application.Current.MainPage = new MasterPage(userInfo);
					} else {
						Application.Current.MainPage = new NavigationPage(new MasterPage(userInfo));
					}
				});
			});

            // Shows version and build together, for example "1.2 (15)".
            versionText.Text = Xamarin.Essentials.VersionTracking.CurrentVersion + " (" + Xamarin.Essentials.VersionTracking.CurrentBuild + ")";
		}

		/// <summary>
		/// This method is async void, so the constructor does not wait for the alert; choosing
		/// retry calls it again, and NetworkAccess is checked afresh each time.
		/// </summary>
		private async void CheckInternetConnection() {
			if (Connectivity.NetworkAccess == NetworkAccess.Internet) {
                Detail = new NavigationPage(new PublicNoticiasRecientesPage());
				GetMenu();

                MessagingCenter.Subscribe<App, Notificacion>(this, "NotificacionAbierta", (sender1, notificacion) => {
                    
                });
            } else {
                bool retry = await DisplayAlert("No hay conexión a internet", "Conéctese a una red y luego vuelva a intentarlo", "Reintentar", "Cerrar");
                if (retry) {
					CheckInternetConnection();
				} else {
					// Closing the app goes through a platform service resolved via
					// DependencyService.
					DependencyService.Get<ICloseApplication>().closeApplication();
				}
			}
		}

		/// <summary>
		/// Only entries with menuIdPadre 0 become rows, added in list order; BottomMenuItem
		/// receives the full list to find each row's children.
		/// </summary>
		private async void GetMenu() {
			var menu = await ObtenerMenu();

			if (menu != null) {
				foreach (var item in menu) {
					if (item.menuIdPadre == 0) {
						AddItem(item, menu);
					}
				}
			}
		}

		private void AddItem(ItemMenu item, List<ItemMenu> menu) {
			var bottomMenuItem = new BottomMenuItem(item, menu);

			// The expand icon gets its own tap handler only when the row has children; leaf rows
			// rely on the row handler below.
			if (bottomMenuItem.itemsHijos != null && bottomMenuItem.itemsHijos.Count > 0) {
				bottomMenuItem.img.GestureRecognizers.Add(new TapGestureRecognizer {
					Command = new Command(() => {
						bottomMenuItem.hijosContent.IsVisible = !bottomMenuItem.hijosContent.IsVisible;
						bottomMenuItem.img.Source = bottomMenuItem.hijosContent.IsVisible ? "compress_icon" : "expand_icon";

						foreach (BottomMenuItem i in listaMenu) {
							if (i.item.menuId != item.menuId) {
								i.hijosContent.IsVisible = false;
								i.img.Source = "expand_icon";
							}
						}
					})
				});
			}

			bottomMenuItem.GestureRecognizers.Add(new TapGestureRecognizer {
				Command = new Command(() => {
					if (bottomMenuItem.itemsHijos != null && bottomMenuItem.itemsHijos.Count > 0) {
						bottomMenuItem.hijosContent.IsVisible = !bottomMenuItem.hijosContent.IsVisible;
						bottomMenuItem.img.Source = bottomMenuItem.hijosContent.IsVisible ? "compress_icon" : "expand_icon";
						foreach (BottomMenuItem i in listaMenu) {
							if (i.item.menuId != item.menuId) {
								i.hijosContent.IsVisible = false;
								i.img.Source = "expand_icon";
							}
						}
					} else {
						// A leaf row closes the drawer before any navigation.
						IsPresented = false;

						// A web page is pushed only when tipoItem is not "Interno" and the link
						// contains "http" in any case; otherwise the tap only closes the drawer.
						if (!item.tipoItem.Equals("Interno") && item.link != null && item.link.ToLower().Contains("http")) {
							MessagingCenter.Send<Application, Page>(Application.Current, "PushPage", new WebViewPage(item.link, item.nombre));
						}
					}
				})
			});

			// The row is registered before its children are built and is appended to ItemsContent
			// last.
			listaMenu.Add(bottomMenuItem);

			if (bottomMenuItem.itemsHijos != null && bottomMenuItem.itemsHijos.Count > 0) {
				foreach (ItemMenu i in bottomMenuItem.itemsHijos) {
					AddItemHijo(i, bottomMenuItem);
				}
			}

			ItemsContent.Children.Add(bottomMenuItem);
		}

		private void AddItemHijo(ItemMenu hijo, BottomMenuItem lyItem) {
			var itemHijo = new StackLayout {
				Margin = new Thickness(0, 8, 0, 8),
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = {
					new Label {
						Text = hijo.nombre,
						FontSize = 17,
						TextColor = Color.White,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.Center
					}
				},
				GestureRecognizers = {
					new TapGestureRecognizer {
						Command = new Command(() => {
							IsPresented = false;

							if (!hijo.tipoItem.Equals("Interno") && hijo.link != null && hijo.link.ToLower().Contains("http")) {
								MessagingCenter.Send<Application, Page>(Application.Current, "PushPage", new WebViewPage(hijo.link, hijo.nombre));
							}
						})
					}
				}
			};

			lyItem.hijosContent.Children.Add(itemHijo);
		}

		/// <summary>
		/// Fetches the company's menu without authentication. On OK, the "data" property of the
		/// JSON body is deserialized into the list; any other status returns null, which GetMenu
		/// treats as no menu.
		/// </summary>
		private async Task<List<ItemMenu>> ObtenerMenu() {
			RespuestaServer resultado = await ServerClient.OperarMetodoGetNoAuth(StaticData.API_URL + "LadoPublico/Mobile/Left/Empresa/" + StaticData.ID_EMPRESA.ToString());
			if (resultado.statusCode == System.Net.HttpStatusCode.OK) {
				var itemsResult = JObject.Parse(resultado.respuesta);
				return JsonConvert.DeserializeObject<List<ItemMenu>>(itemsResult.GetValue("data").ToString(), StaticData.JSON_SETTINGS);
			} else {
				return null;
			}
		}

		/// <summary>
		/// Each icon handler opens a fixed external profile page through Device.OpenUri.
		/// </summary>
		private void YoutubeIcon_Clicked(object sender, EventArgs e) {
			Device.OpenUri(new Uri("https://www.youtube.com/user/ExampleOrg"));
		}

		private void LinkedinIcon_Clicked(object sender, EventArgs e) {
			Device.OpenUri(new Uri("https://www.linkedin.com/company/example-org/"));
		}

		private void FlickrIcon_Clicked(object sender, EventArgs e) {
			Device.OpenUri(new Uri("https://www.flickr.com/photos/exampleorg/"));
		}

		private void TwitterIcon_Clicked(object sender, EventArgs e) {
			Device.OpenUri(new Uri("https://twitter.com/exampleorg"));
		}
	}
}
