/*
 * Drives the request screens end to end through the text-driven phone. Open signs a user in, walks
 * the menu to the Solicitudes list and taps one entry. Each test then taps, types and picks on the
 * returned screen text, and checks both the alerts and the request records held by the in-memory
 * store. The store starts with three requests, so the first one sent gets id 4. User 101 sends and
 * reads their own requests, while user 100 approves or rejects pending ones.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using DaltaRa.Platform;
using DaltaRa.Server;
using Xunit;

namespace DaltaRa.Tests
{
    public class RequestJobsTests : AppTest
    {
        // Start stores the session before the head's start, so Forms must be up already when this runs first.

        JsonObject Solicitud(int id) => Store.Objs("solicitudes").Single(s => Store.I(s["idSolicitud"]) == id);

        /// <summary>
        /// Signs the user in, opens the menu and its Solicitudes entry, then taps the given item;
        /// the returned text is the screen after that last tap, which callers search for labels and
        /// values.
        /// </summary>
        string Open(int userId, string item)
        {
            Start(userId);
            Do("menu");
            Do("tap Solicitudes");
            return Do("tap " + item);
        }

        [Fact]
        public void A_request_is_filled_computed_and_sent_the_manager_approves_and_rejects_and_the_requester_sees_it()
        {
            // User 101's list of request types; the form for the chosen type opens on the next
            // tap.
            Assert.Contains("#2 Permiso sin goce de sueldo", Open(101, "Nueva solicitud"));
            string form = Do("tap Feriado legal");
            // The vacation form shows 12 available days, and the replacement name field stays
            // hidden until the replacement question is answered Sí.
            Assert.Contains("Días disponibles\n12", form);
            Assert.DoesNotContain("Nombre del reemplazo", form);
            Do("type entry 3");
            // Three days from Friday 31 January 2031 are expected to end on Tuesday 4 February,
            // past the weekend between them.
            Assert.Contains("Hasta\n[date@2] 2031-02-04", Do("pick date 2031-01-31"));
            Assert.Contains("Nombre del reemplazo\n[entry@2]", Do("tap Sí"));
            Do("type entry@2 Bruno Rojas");
            Do("tap Enviar");
            Assert.Equal("Solicitud enviada exitosamente", TextScreen.LastAlert.Title);
            // Picked dates are stored as dd-MM-yyyy, and the replacement answer and name are kept
            // as text in the record's data object.
            var sent = Solicitud(4)["data"];
            Assert.Equal(("3", "31-01-2031", "04-02-2031", "Sí", "Bruno Rojas"),
                (Store.S(sent["diasSolicitados"]), Store.S(sent["desde"]), Store.S(sent["hasta"]), Store.S(sent["reemplazo"]), Store.S(sent["nombreReemplazo"])));

            // User 100 sees each pending request with its name, type, day count and date range in
            // dd-MM-yyyy.
            string pending = Open(100, "Solicitudes por aprobar");
            Assert.Contains("Ana Pérez Soto\nFeriado legal\n3 días\nDesde: 31-01-2031\nHasta: 04-02-2031", pending);
            // The @2 suffix taps the second Aprobar button, which acts on request 3; the first
            // Rechazar then acts on request 1, and the request just sent stays pending.
            Do("tap Aprobar@2");
            Do("choose Confirmar");
            Assert.Equal("Solicitud aprobada con éxito", TextScreen.LastAlert.Title);
            Do("ok");
            Do("tap Rechazar");
            // The reason typed in the prompt is stored as the request's motivo.
            Do("answer Falta personal");
            Assert.Equal("Solicitud rechazada con éxito", TextScreen.LastAlert.Title);
            Assert.Equal(("Rechazada", "Falta personal", "Aprobada", "Pendiente"),
                (Store.S(Solicitud(1)["state"]), Store.S(Solicitud(1)["motivo"]), Store.S(Solicitud(3)["state"]), Store.S(Solicitud(4)["state"])));

            string mine = Open(101, "Mis solicitudes");
            Assert.Contains("Hasta: 04-02-2031\nEstado: Pendiente", mine);
            // Request 1's end date is seeded sixteen days after today, so the expected text is
            // computed the same way.
            Assert.Contains("Hasta: " + System.DateTime.Today.AddDays(16).ToString("dd-MM-yyyy") + "\nEstado: Rechazada", mine);
        }

        [Fact]
        public void The_permit_form_sends_the_picked_time_and_the_uploaded_photo_and_document()
        {
            // The files live in the test data folder, and the two environment variables point the
            // gallery and file pickers at them for this test.
            string photo = Path.Combine(DataFolder, "respaldo.png"), pdf = Path.Combine(DataFolder, "respaldo.pdf");
            File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
            File.WriteAllText(pdf, "%PDF-1.4\n%%EOF\n");
            Environment.SetEnvironmentVariable("DALTARA_PHOTO", photo);
            Environment.SetEnvironmentVariable("DALTARA_FILE", pdf);
            try
            {
                Open(101, "Nueva solicitud");
                Do("tap Permiso sin goce de sueldo");
                Do("pick date 2031-01-31");
                Do("pick time 09:15");
                Do("pick time@2 14:00");
                Assert.Contains("Describe el motivo", Do("tap Otro"));
                Do("tap select_camera_icon");
                Do("choose Galería");
                Do("tap select_file_icon");
                Do("tap Enviar");
                Assert.Equal("Solicitud enviada exitosamente", TextScreen.LastAlert.Title);
                var sent = Solicitud(4)["data"];
                // Picked times come back with seconds added, so 09:15 is stored as 09:15:00.
                Assert.Equal(("31-01-2031", "09:15:00", "14:00:00", "Otro"), (Store.S(sent["fechaPermiso"]), Store.S(sent["horaInicio"]), Store.S(sent["horaFin"]), Store.S(sent["motivo"])));
                Assert.EndsWith(".png", Store.S(sent["foto"]));
                Assert.EndsWith(".pdf", Store.S(sent["documento"]));
                // The uploaded document's bytes reach the server store unchanged, while the record
                // only holds a name ending in the file's extension.
                Assert.Equal(File.ReadAllBytes(pdf), Store.Uploads.Single(u => u.Key.EndsWith(".pdf")).Value);
            }
            finally
            {
                // Cleared in finally so later tests do not pick up these files even if an
                // assertion above failed.
                Environment.SetEnvironmentVariable("DALTARA_PHOTO", null);
                Environment.SetEnvironmentVariable("DALTARA_FILE", null);
            }
        }

        [Fact]
        public void Sending_stops_at_the_first_field_that_fails_its_rule_or_is_required_and_empty()
        {
            Open(101, "Nueva solicitud");
            Do("tap Feriado legal");
            // Taps Enviar, requires exactly one new alert, dismisses it, and returns its title and
            // message joined by " | "; an empty message leaves the trailing separator.
            string Enviar()
            {
                int before = TextScreen.Alerts.Count;
                Do("tap Enviar");
                Assert.Equal(before + 1, TextScreen.Alerts.Count);
                Do("ok");
                return TextScreen.LastAlert.Title + " | " + TextScreen.LastAlert.Message;
            }
            const string dias = "Los días solicitados deben estar entre 1 y tus días disponibles | ";
            // With nothing typed, and then with 13 days against 12 available, the day count is the
            // first field to fail.
            Assert.Equal(dias, Enviar());
            Do("type entry 13");
            Assert.Equal(dias, Enviar());
            Do("type entry 2");
            // 25 December of the current year and Saturday 1 February 2031 are both refused as
            // start days under the holiday rule.
            Do("pick date " + System.DateTime.Today.Year + "-12-25");
            Assert.Equal("El día de inicio no puede ser feriado | ", Enviar());
            Do("pick date 2031-02-01");
            Assert.Equal("El día de inicio no puede ser feriado | ", Enviar());
            Do("pick date 2031-01-31");
            // Once the dates pass, the unanswered replacement question is the first required field
            // left empty.
            Assert.Equal("Debe completar los campos | Favor validar ¿Dejas reemplazo?", Enviar());
            // No failed send adds a record, so the store still holds only its three seeded
            // requests.
            Assert.Equal(3, Store.Arr("solicitudes").Count);
        }

        [Fact]
        public void A_visibility_condition_that_cannot_be_evaluated_alerts()
        {
            var fields = Store.Objs("formularios").First()["fields"].AsArray();
            // The comentario field gets a condition on the day count, which is still empty when
            // the form opens, and opening the form then ends in the generic error alert.
            fields.Single(f => Store.S(f["label"]) == "comentario")["visibleCondition"] = new JsonObject { ["conditionElement"] = "diasSolicitados", ["condition"] = "{0} > 5" };
            Open(101, "Nueva solicitud");
            Do("tap Feriado legal");
            Assert.Equal("Se ha producido un error inesperado", TextScreen.LastAlert?.Title);
        }

        [Fact]
        public void A_rejection_needs_a_reason_and_a_request_resolved_meanwhile_alerts()
        {
            Open(100, "Solicitudes por aprobar");
            Do("tap Rechazar");
            // Cancelling the reason prompt leaves the request pending.
            Do("cancel");
            Assert.Equal("Pendiente", Store.S(Solicitud(1)["state"]));
            // The request is marked approved in the store behind the open list, so the approval
            // that follows meets an already resolved request: it alerts and leaves idJefe unset.
            Solicitud(1)["state"] = "Aprobada";
            Do("tap Aprobar");
            Do("choose Confirmar");
            Assert.Equal("Se ha producido un error inesperado", TextScreen.LastAlert.Title);
            Assert.Null(Solicitud(1)["idJefe"]);
        }
    }
}
