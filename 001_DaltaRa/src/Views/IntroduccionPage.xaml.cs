/*
 * Shows a swipeable three-slide introduction and, once the user finishes it, replaces the app's
 * root page. The constructor builds each slide in code as an AbsoluteLayout that stacks a
 * stretched background image under a proportion-keeping foreground image, adds a bottom button to
 * the third slide, and hands the list to the rotator declared in the page markup. Tapping the
 * button, or the Button_Clicked handler, records that the introduction was completed and swaps
 * Application.Current.MainPage, choosing the member or the public master page from the stored
 * login response.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace DaltaRa.Views
{
	public partial class IntroduccionPage : ContentPage
	{
        /// <summary>
        /// Login response passed in by the caller; null means no signed-in user, which routes the
        /// finished introduction to the public master page.
        /// </summary>
        private RespuestaLoginClass usuario;

        public IntroduccionPage (RespuestaLoginClass usuario)
		{
			InitializeComponent ();
            this.usuario = usuario;

            // The introduction runs full screen, so the navigation bar is hidden even when the
            // page is pushed inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);

            List<Syncfusion.SfRotator.XForms.SfRotatorItem> rotarData = new List<Syncfusion.SfRotator.XForms.SfRotatorItem>();

            Button btn1 = new Button()
            {
                Text = "Ingresa aquí y sorpréndete",  
                BackgroundColor = Color.FromHex("#002E54"),
                Margin = new Thickness(50),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                CornerRadius = 20,
                HeightRequest = 40,
                TextColor = Color.White
            };
            // Only acts on the last slide: SelectedIndex is zero-based, so 2 is the third of the
            // three items added below; taps elsewhere do nothing.
            btn1.Clicked += (e, o) => {
                if (rotator.SelectedIndex == 2)
                {
                    // The completion flag is written before the root page is replaced, so it is
                    // saved even though this page is discarded right after.
                    DaltaRa.Manager.FileManager.SetIntroduccionOk();
                    if (usuario != null)
                    {
                        // Assigning MainPage drops the whole current navigation stack, so the user
                        // cannot go back to the introduction.
                        Application.Current.MainPage = new NavigationPage(new MasterPage(usuario));
                    }
                    else
                    {
                        Application.Current.MainPage = new NavigationPage(new PublicMasterPage());
                    }

                }
            };

            // Wraps the button so its EndAndExpand option pins it to the bottom of the slide; this
            // layout is placed last on slide three so it draws above both images.
            StackLayout sl1 = new StackLayout() { 
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { btn1 },
            };



            // Background images use Aspect.Fill, stretching to the whole slide even if that
            // distorts them.
            Image intro2_1 = new Image { Source = "intro_back_1", 
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand, Aspect = Aspect.Fill

            };
            Image intro2_2 = new Image { Source = "intro_back_2", 
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand, Aspect = Aspect.Fill
            };
            Image intro2_3 = new Image { Source = "intro_back_3", 
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand, Aspect = Aspect.Fill
            };

            // Both platform branches give AspectFit, so foreground images keep their proportions
            // and may leave bands of the slide colour around them.
            Aspect fit = Device.RuntimePlatform == Device.iOS ? Aspect.AspectFit : Aspect.AspectFit;

            Image intro1_1 = new Image { Source = "intro_1", 
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand, Aspect = fit
            };
            Image intro1_2 = new Image { Source = "intro_2", 
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand, Aspect = fit
            };
            Image intro1_3 = new Image { Source = "intro_3", 
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand, Aspect = fit
            };

            // Proportional bounds (0, 0, 1, 1) with AbsoluteLayoutFlags.All make each child cover
            // its AbsoluteLayout completely, so every element in a slide overlaps exactly.
            AbsoluteLayout.SetLayoutBounds(sl1, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(sl1, AbsoluteLayoutFlags.All);

            AbsoluteLayout.SetLayoutBounds(intro2_1, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(intro2_1, AbsoluteLayoutFlags.All);

            AbsoluteLayout.SetLayoutBounds(intro2_2, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(intro2_2, AbsoluteLayoutFlags.All);

            AbsoluteLayout.SetLayoutBounds(intro2_3, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(intro2_3, AbsoluteLayoutFlags.All);

            AbsoluteLayout.SetLayoutBounds(intro1_1, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(intro1_1, AbsoluteLayoutFlags.All);

            AbsoluteLayout.SetLayoutBounds(intro1_2, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(intro1_2, AbsoluteLayoutFlags.All);

            AbsoluteLayout.SetLayoutBounds(intro1_3, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(intro1_3, AbsoluteLayoutFlags.All);
                   

            // Within each slide the child order sets drawing order: the background image first,
            // then the foreground image on top.
            rotarData.Add(new Syncfusion.SfRotator.XForms.SfRotatorItem()
            {
                ItemContent = new AbsoluteLayout
                {
                    BackgroundColor = Color.FromHex("#EEF5FD"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children ={ intro2_1, intro1_1 }
                }
            });

            rotarData.Add(new Syncfusion.SfRotator.XForms.SfRotatorItem()
            {
                ItemContent = new AbsoluteLayout
                {
                    BackgroundColor = Color.FromHex("#EEF5FD"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children ={ intro2_2, intro1_2 }
                }
            });

            rotarData.Add(new Syncfusion.SfRotator.XForms.SfRotatorItem()
            {
                ItemContent = new AbsoluteLayout
                {
                    BackgroundColor = Color.FromHex("#EEF5FD"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children ={  intro2_3, intro1_3, sl1  }
                }
            });
            // Assigned after all three items are built, so the rotator receives the complete slide
            // list at once.
            rotator.ItemsSource = rotarData;

            // The null-conditional call skips the analytics screen report when no
            // IFirebaseAnalyticsService implementation is registered.
            Xamarin.Forms.DependencyService.Get<IFirebaseAnalyticsService>()?.SetView("Introduccion", "");

        }

        /// <summary>
        /// Runs the same last-slide check and navigation as the code button's lambda, so a change
        /// to one should be made to the other.
        /// </summary>
        void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            if (rotator.SelectedIndex == 2)
            {
                DaltaRa.Manager.FileManager.SetIntroduccionOk();
                if (usuario != null)
                {
                    Application.Current.MainPage = new NavigationPage(new MasterPage(usuario));
                }
                else
                {
                    Application.Current.MainPage = new NavigationPage(new PublicMasterPage());
                }

            }
        }

    }
}
