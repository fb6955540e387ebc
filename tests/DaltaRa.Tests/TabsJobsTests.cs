/*
 * Checks the calendar and contacts tabs of the members area for user 101. The user's photo URL
 * points to a file the server lacks, and the toolbar must still show its user icon with no error
 * on screen. Each test switches tabs by index and reads the returned screen text.
 */
using System;
using System.Linq;
using DaltaRa.Platform;
using Xamarin.Forms;
using Xunit;

namespace DaltaRa.Tests
{
    public class TabsJobsTests : AppTest
    {
        [Fact]
        public void Calendar_tab_shows_the_months_events_with_the_servers_colour_and_title()
        {
            Store.User(101)["foto"] = Server.Urls.First() + "/files/uploads/perdida.png";   // a photo that fails to download
            Start(userId: 101);
            string screen = Do("tab 4");
            Assert.DoesNotContain("ERROR", screen);
            Assert.Contains("TOOLBAR user_icon", screen);
            screen = Do("wait 7");   // the tab loads its events a while after the home has loaded
            Assert.Contains("PAGE Calendario institucional", screen);
            Assert.Contains("days with events: 5, 15,", screen);
            var calendar = All<Xamarin.Plugin.Calendar.Controls.Calendar>(Application.Current.MainPage).Single();
            // The event dots take their colour from the server's value.
            Assert.Equal(Color.FromHex("#1669B1"), calendar.EventIndicatorColor);

            // Picking the 5th of this month lists that day's event with its time.
            screen = Do("pick calendar " + DateTime.Today.ToString("yyyy-MM-05"));
            Assert.Contains("10:00", screen);
            Assert.Contains("Reunión de coordinación", screen);

            // refreshing on another month and year fetches that month of that year
            Do("pick calendar " + (DateTime.Today.Year + 1) + "-01-15");
            Assert.Contains("days with events: 5, 15, 22", Do("refresh"));
        }

        [Fact]
        public void Contacts_tab_pages_searches_and_opens_phone_and_mail()
        {
            Store.User(101)["foto"] = Server.Urls.First() + "/files/uploads/perdida.png";   // a photo that fails to download
            Start(userId: 101);
            string screen = Do("tab 2");
            Assert.DoesNotContain("ERROR", screen);
            Assert.Contains("TOOLBAR user_icon", screen);
            Assert.Contains("Alejandra Araya", screen);
            // The pager shows page 3 right before the next button; carriage returns are stripped
            // so the check holds with either line ending.
            Assert.Contains("3\nBUTTON next_icon", screen.Replace("\r", ""));

            // Page 3 replaces the first page's contacts; previous and next then move one page each
            // way.
            screen = Do("tap 3");
            Assert.Contains("Vicente Zúñiga", screen);
            Assert.DoesNotContain("Alejandra Araya", screen);
            Assert.Contains("Gabriela Herrera", Do("tap PreviousIcon"));
            Assert.Contains("Vicente Zúñiga", Do("tap NextIcon"));

            // Typing filters the list by name.
            screen = Do("type BuscadorEntry bruno");
            Assert.Contains("Bruno Rojas Vera", screen);
            Assert.DoesNotContain("Alejandra Araya", screen);
            screen = Do("type BuscadorEntry zzzz");   // no match: the search is cleared and all are shown
            Assert.Contains("[BuscadorEntry] (Buscar)", screen);
            Assert.Contains("Alejandra Araya", screen);

            Do("tap phone_dark");
            Do("tap mail_dark");
            // Taps on the first contact's phone and mail icons open tel: and mailto: links, which
            // the phone records in order.
            Assert.Equal(new[] { "tel:+56223450001", "mailto:alejandra.araya@example.com" },
                Phone.OpenedUris.Select(u => u.OriginalString));
        }
    }
}
