/*
 * Drives the canteen ticket screens end to end against the test server's store, and checks both
 * what is rendered and what the store holds afterwards. The first test walks user 101 from the
 * ticket list, through the photo the profile lacks and the purchase form, to the new ticket with
 * its QR image. The second uses user 100 to check which tickets carry a QR and how a refused
 * purchase appears. The third removes the price attribute before buying. The photo test sets a
 * process-wide environment variable and clears it in a finally block, so later tests start without
 * it.
 */
using System;
using System.IO;
using System.Linq;
using DaltaRa.Platform;
using DaltaRa.Server;
using Xunit;

namespace DaltaRa.Tests
{
    public class CanteenJobsTests : AppTest
    {

        /// <summary>
        /// Number of tickets in the store's canteen data. It is read fresh on every use, so a count
        /// taken before a purchase attempt can be compared with one taken after.
        /// </summary>
        int Tickets => Store.Data["casino"]["tickets"].AsArray().Count;

        [Fact]
        public void Canteen_lists_tickets_uploads_the_missing_photo_buys_and_shows_todays_QR()
        {
            string photo = Path.Combine(DataFolder, "foto.png");
            File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
            // The bytes from the base64 literal are written to the test's data folder, and the
            // environment variable then points at that file for the photo step.
            Environment.SetEnvironmentVariable("DALTARA_PHOTO", photo);
            try
            {
                Start(userId: 101);
                Do("menu");
                // User 101's list shows the consumed total as a table cell.
                Assert.Contains("| Consumido | $2500", Do("tap Casino"));
                // User 101 has no Foto attribute yet, so buying first leads to a screen offering
                // to take a photograph rather than to the form.
                Assert.Contains("BUTTON Tomar Fotografía", Do("tap Comprar Vale"));
                Do("tap Tomar Fotografía");
                // Saving the photo opens the purchase form, which shows 12 lunches available and
                // the user's rut filled in.
                string form = Do("tap Guardar");
                Assert.Contains("Almuerzos Disponibles: 12", form);
                Assert.Contains("[rutEntry] 12.345.678-5", form);
                // The Foto attribute in user 101's stored profile now holds a path under uploads/,
                // so the photo reached the server before the purchase.
                Assert.Contains("uploads/", Store.S(Store.User(101)["atributos"].AsArray().Single(a => Store.S(a["nombre"]) == "Foto")["valor"]));
                Do("pick confirmacionCheck true");
                // The form's button reads "Comprar vale" with a lower-case v, unlike "Comprar
                // Vale" on the list; the consent checkbox was set just before.
                string ticket = Do("tap Comprar vale");
                Assert.Contains("PAGE Ticket", ticket);
                // The new ticket is shown at once with id 5, today's date as dd/MM/yyyy and a QR
                // image rendered from a stream.
                Assert.Contains("Vale Id: 5", ticket);
                Assert.Contains(DateTime.Now.ToString("dd/MM/yyyy"), ticket);
                Assert.Contains("IMAGE (stream)", ticket);
                // One purchase takes the store's available lunches from 12 to 11.
                Assert.Equal(11, Store.I(Store.Data["casino"]["almuerzosDisponibles"]));
            }
            finally
            {
                Environment.SetEnvironmentVariable("DALTARA_PHOTO", null);
            }
        }

        [Fact]
        public void Buying_needs_the_consent_a_refusal_shows_the_servers_reason_and_only_todays_issued_ticket_has_a_QR()
        {
            // User 100 already holds a ticket for today (row #1) and an older one (row #2).
            Start(userId: 100);
            Do("menu");
            Do("tap Casino");
            // Today's ticket shows its QR image.
            Assert.Contains("IMAGE (stream)", Do("tap #1"));
            Do("back");
            string old = Do("tap #2");
            Assert.Contains("Vale Id: 3", old);
            // The older ticket, id 3, is shown without a QR image.
            Assert.DoesNotContain("IMAGE (stream)", old);
            Do("back");
            Do("tap Comprar Vale");
            int before = Tickets;
            // Without the consent checkbox ticked, the buy button raises no alert at all.
            Do("tap Comprar vale");
            Assert.Null(TextScreen.LastAlert);
            Do("pick confirmacionCheck true");
            Do("tap Comprar vale");
            // With consent given, the server refuses because a ticket for today exists, and its
            // message becomes the alert word for word; the ticket count stays unchanged.
            Assert.Equal("Ya tienes un vale de almuerzo para hoy.", TextScreen.LastAlert.Message);
            Assert.Equal(before, Tickets);
        }

        [Fact]
        public void Buying_with_no_price_in_the_profile_alerts_instead_of_crashing()
        {
            // Removing the Valor attribute from user 100's stored profile before the app starts
            // leaves the purchase without a price.
            var atributos = Store.User(100)["atributos"].AsArray();
            atributos.Remove(atributos.Single(a => Store.S(a["nombre"]) == "Valor"));
            Start(userId: 100);
            Do("menu");
            Do("tap Casino");
            Do("tap Comprar Vale");
            Do("pick confirmacionCheck true");
            // The purchase ends in the generic unexpected-error alert, not an error screen.
            Assert.DoesNotContain("ERROR", Do("tap Comprar vale"));
            Assert.Equal("Se ha producido un error inesperado", TextScreen.LastAlert.Title);
        }
    }
}
