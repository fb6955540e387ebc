/*
 * Exercises the request-form rules beneath the screens. These are the date and validation
 * functions looked up by name, the required-field check on a single field, a whole FormularioView
 * built from JSON, the individual field controls, and each request type's display lines. Before
 * each test the constructor registers the file service and writes a one-day holiday list, which
 * the business-day functions and SoloDiaHabil then honour. The form functions take dates as
 * dd-MM-yyyy, and a year-first date gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DaltaRa.Controls;
using DaltaRa.Droid.Services;
using DaltaRa.GraphicStructure.Formularios;
using DaltaRa.Manager;
using DaltaRa.Platform;
using DaltaRa.Structure;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;

namespace DaltaRa.Tests
{
    /// <summary>The request form's rules: computed dates, validations, required fields, visibility, and a request's display lines.</summary>
    public class FormularioTests : AppTest
    {
        public FormularioTests()
        {
            Phone.Init();
            // FileManager writes through the registered ISaveAndLoad, so registration has to come
            // before the holiday list is written.
            DependencyService.Register<ISaveAndLoad, SaveAndLoad>();
            // Monday 3 February 2031 is a holiday here.
            FileManager.WriteListFeriados(new List<FechaFeriado> { new FechaFeriado { fecha = new DateTime(2031, 2, 3) } });
        }

        /// <summary>
        /// Calls a form function by name, passing every argument as a string; null means the name
        /// is unknown or the input could not be read.
        /// </summary>
        static object Value(string function, params string[] values) => FormularioFunctions.getValue(function, values.ToList());
        /// <summary>
        /// Same lookup for validations, which return a plain bool.
        /// </summary>
        static bool Valid(string function, params string[] values) => FormularioFunctions.getValidation(function, values.ToList());

        [Fact]
        public void Computed_dates_count_the_start_as_day_one_and_business_days_skip_weekends_and_holidays()
        {
            // 28-01-2031 is a Tuesday; counting it as day one, three business days end on Thursday
            // the 30th.
            Assert.Equal(new DateTime(2031, 1, 30), Value("AddBusinessDays", "28-01-2031", "3"));
            // From Friday the 31st: Friday is day one, the weekend and the Monday holiday are
            // skipped, Tuesday is day two and Wednesday the 5th is day three.
            Assert.Equal(new DateTime(2031, 2, 5), Value("AddBusinessDays", "31-01-2031", "3"));
            // A count of 2.5 gives the same day as 3.
            Assert.Equal(new DateTime(2031, 2, 5), Value("AddBusinessDays", "31-01-2031", "2.5"));
            // A count of 1 returns the start date itself, and so does a negative count.
            Assert.Equal(new DateTime(2031, 1, 31), Value("AddBusinessDays", "31-01-2031", "1"));
            Assert.Equal(new DateTime(2031, 1, 31), Value("AddBusinessDays", "31-01-2031", "-2"));
            // Calendar days also count the start as day one and include the weekend and the
            // holiday: Friday the 31st plus 5 is Tuesday the 4th.
            Assert.Equal(new DateTime(2031, 2, 4), Value("AddAllDays", "31-01-2031", "5"));
            // An unreadable date, an empty count and an unknown function name all give null rather
            // than an exception.
            Assert.Null(Value("AddAllDays", "2031-01-31", "5"));
            Assert.Null(Value("AddBusinessDays", "31-01-2031", ""));
            Assert.Null(Value("Otra", "31-01-2031", "5"));
        }

        [Fact]
        public void Each_validation_checks_its_rule_an_unknown_one_passes_and_unreadable_values_fail()
        {
            // With a count of 5, DayDifference passes when the first date is five calendar days
            // after the second and fails at four.
            Assert.True(Valid("DayDifference", "05-02-2031", "31-01-2031", "5"));
            Assert.False(Valid("DayDifference", "04-02-2031", "31-01-2031", "5"));
            // Equal dates with a count of 0 fail.
            Assert.False(Valid("DayDifference", "31-01-2031", "31-01-2031", "0"));
            // MayorIgual passes when the first number is at least the second, so equal values
            // pass.
            Assert.True(Valid("MayorIgual", "3", "3"));
            Assert.False(Valid("MayorIgual", "2", "3"));
            // MenorAMayorA needs the value between the bounds with both ends included: 1 and 12
            // pass, 0 and 13 fail.
            Assert.True(Valid("MenorAMayorA", "1", "1", "12") && Valid("MenorAMayorA", "12", "1", "12"));
            Assert.False(Valid("MenorAMayorA", "0", "1", "12") || Valid("MenorAMayorA", "13", "1", "12"));
            // SoloDemical05 accepts any multiple of 0.5, negative or whole; a quarter fails.
            Assert.True(Valid("SoloDemical05", "2.5") && Valid("SoloDemical05", "-1.5") && Valid("SoloDemical05", "3"));
            Assert.False(Valid("SoloDemical05", "2.25"));
            // SoloDiaHabil rejects the Monday holiday written by the constructor and accepts the
            // Tuesday after it.
            Assert.False(Valid("SoloDiaHabil", "03-02-2031"));
            Assert.True(Valid("SoloDiaHabil", "04-02-2031"));
            // An unknown validation passes whatever the value.
            Assert.True(Valid("Otra", "x"));
            // An empty value or too few arguments makes a validation fail instead of throwing.
            Assert.False(Valid("MenorAMayorA", "", "1", "12"));
            Assert.False(Valid("DayDifference", "05-02-2031"));
        }

        [Fact]
        public void Only_a_required_field_must_be_filled_and_a_required_number_must_read_as_one()
        {
            // A field that isn't required is valid even when a numeric field holds text or the
            // value is unset.
            Assert.True(new CampoFormulario { obligatorio = false, tipoDato = "numericEntry", valor = "abc" }.campoValido());
            Assert.True(new CampoFormulario { obligatorio = false, tipoDato = "textEntry" }.campoValido());
            // A required field fails when empty, and a required numeric field fails when its text
            // doesn't parse as a number.
            Assert.False(new CampoFormulario { obligatorio = true, tipoDato = "textEntry", valor = "" }.campoValido());
            Assert.False(new CampoFormulario { obligatorio = true, tipoDato = "numericEntry", valor = "tres" }.campoValido());
            Assert.True(new CampoFormulario { obligatorio = true, tipoDato = "numericEntry", valor = "3" }.campoValido());
            // For a required radio selection, "No" counts as a filled value.
            Assert.True(new CampoFormulario { obligatorio = true, tipoDato = "radioButtonSelection", valor = "No" }.campoValido());
        }

        [Fact]
        public void The_form_shows_fields_by_their_condition_and_sets_computed_values()
        {
            // Both dias and desde recompute hasta from the same two labels, so changing either one
            // updates it. nombre shows only while reemplazo is "Sí". huerfano's condition names a
            // field that doesn't exist, and vacio's condition is empty.
            var formulario = JsonConvert.DeserializeObject<Formulario>(@"{ ""fields"": [
                { ""label"": ""dias"", ""tipoDato"": ""numericEntry"", ""editable"": true,
                  ""changeOtherWhenValueChanged"": { ""function"": ""AddBusinessDays"", ""fromLabels"": ""desde,dias"", ""toLabel"": ""hasta"" } },
                { ""label"": ""desde"", ""tipoDato"": ""date"", ""editable"": true, ""valor"": ""31-01-2031"",
                  ""changeOtherWhenValueChanged"": { ""function"": ""AddBusinessDays"", ""fromLabels"": ""desde,dias"", ""toLabel"": ""hasta"" } },
                { ""label"": ""hasta"", ""tipoDato"": ""date"", ""valor"": ""31-01-2031"" },
                { ""label"": ""reemplazo"", ""tipoDato"": ""radioButtonSelection"", ""editable"": true, ""values"": [ { ""value"": ""Sí"" }, { ""value"": ""No"" } ] },
                { ""label"": ""nombre"", ""tipoDato"": ""textEntry"", ""visibleCondition"": { ""conditionElement"": ""reemplazo"", ""condition"": ""\""{0}\"" == \""Sí\"""" } },
                { ""label"": ""huerfano"", ""tipoDato"": ""textEntry"", ""visibleCondition"": { ""conditionElement"": ""otro"", ""condition"": ""false"" } },
                { ""label"": ""vacio"", ""tipoDato"": ""longTextEntry"", ""visibleCondition"": { ""conditionElement"": ""reemplazo"", ""condition"": """" } } ] }");
            var view = new FormularioView(formulario);
            // Finds the view built for the field with the given label; every label in the JSON is
            // unique, so Single holds.
            FormularioBaseView Campo(string label) => view.camposView.Single(c => c.campo.label == label);
            // The radio buttons follow the order of the values list: Sí, then No.
            var radios = All<RadioButton>(Campo("reemplazo")).ToList();

            // With reemplazo unset, the condition built from its value is false and nombre is
            // hidden.
            Assert.False(Campo("nombre").IsVisible);
            // A condition naming an absent field, or an empty condition, leaves the field visible;
            // huerfano stays visible despite its "false" condition.
            Assert.True(Campo("huerfano").IsVisible && Campo("vacio").IsVisible);
            // Checking Sí shows nombre and checking No hides it again, so the condition is
            // re-evaluated on every change.
            radios[0].IsChecked = true;
            Assert.True(Campo("nombre").IsVisible);
            radios[1].IsChecked = true;
            Assert.False(Campo("nombre").IsVisible);

            // Three business days from the preset desde, Friday the 31st, end on Wednesday the
            // 5th, which is written back to hasta as dd-MM-yyyy.
            All<Entry>(Campo("dias")).Single().Text = "3";
            Assert.Equal("05-02-2031", Campo("hasta").campo.valor);
            // Moving desde to Tuesday the 28th, with dias still at 3, gives Thursday the 30th.
            All<DatePicker>(Campo("desde")).Single().Date = new DateTime(2031, 1, 28);
            Assert.Equal("30-01-2031", Campo("hasta").campo.valor);
            // Text that isn't a number leaves hasta at its last value instead of clearing it.
            All<Entry>(Campo("dias")).Single().Text = "tres";
            Assert.Equal("30-01-2031", Campo("hasta").campo.valor);
        }

        [Fact]
        public void A_computed_date_sent_to_a_file_field_is_ignored()
        {
            var foto = new FormularioBaseView(new CampoFormulario { label = "foto", titulo = "Foto", tipoDato = "photoSelection" });
            // A photo field is handed a computed DateTime, and its value stays null.
            foto.setValue(new DateTime(2031, 2, 5));
            Assert.Null(foto.campo.valor);
        }

        [Fact]
        public void A_stored_multi_selection_is_shown_and_kept_when_another_option_is_checked()
        {
            // The stored value is a JSON array of the selected options.
            var campo = new CampoFormulario { valor = @"[""A"",""B""]", values = new List<OptionValue> { new OptionValue { value = "A" }, new OptionValue { value = "B" }, new OptionValue { value = "C" } } };
            var radios = All<RadioButton>(new FormularioTipoRadioMulti(campo)).ToList();
            // A and B from the stored array start checked; C doesn't.
            Assert.Equal(new[] { true, true, false }, radios.Select(r => r.IsChecked));
            radios[2].IsChecked = true;
            // Checking C appends it after the existing selections instead of replacing them.
            Assert.Equal(@"[""A"",""B"",""C""]", campo.valor);
        }

        [Fact]
        public void A_checkbox_shows_its_stored_value_and_editable_flag()
        {
            // The string "True" reads as checked, and editable false disables the checkbox.
            var checkbox = All<CheckBox>(new FormularioTipoCheckbox(new CampoFormulario { valor = "True", editable = false })).Single();
            Assert.True(checkbox.IsChecked);
            Assert.False(checkbox.IsEnabled);
        }

        /// <summary>
        /// Builds a request of the given type from JSON data and flattens its display lines. A link
        /// line's text and URL are joined with a space so both can be compared.
        /// </summary>
        static List<string> Lines(int tipo, string data) =>
            new SolicitudJefatura { idTipoSolicitud = tipo, data = data }.getListaValores().Select(v => v.esUrl ? v.valor + " " + v.url : v.valor).ToList();

        [Fact]
        public void A_requests_lines_follow_its_type_and_stop_at_the_first_missing_value()
        {
            const string dias = @"{""diasSolicitados"":""3"",""desde"":""31-01-2031"",""hasta"":""05-02-2031""}";
            const string doc = @"{""desde"":""31-01-2031"",""hasta"":""05-02-2031"",""certificado"":""http://x/c.pdf""}";
            var dias3 = new[] { "3 días", "Desde: 31-01-2031", "Hasta: 05-02-2031" };
            var fechas = new[] { "Desde: 31-01-2031", "Hasta: 05-02-2031" };
            var conDoc = fechas.Append("Ver documento http://x/c.pdf");
            // Types 1 and 2 show the days requested followed by the two dates.
            Assert.Equal(dias3, Lines(1, dias));
            Assert.Equal(dias3, Lines(2, dias));
            // Types 3, 4 and 23 add a document line with the certificate URL. Type 5 leaves it out
            // even when it is present, and type 3 without a certificate shows only the dates.
            foreach (int tipo in new[] { 3, 4, 23 })
                Assert.Equal(conDoc, Lines(tipo, doc));
            Assert.Equal(fechas, Lines(5, doc));
            Assert.Equal(fechas, Lines(3, @"{""desde"":""31-01-2031"",""hasta"":""05-02-2031""}"));
            // With only the day count present, type 1 still emits an empty "Desde: " line and then
            // stops, while type 2 stops right after the days.
            Assert.Equal(new[] { "3 días", "Desde: " }, Lines(1, @"{""diasSolicitados"":""3""}"));
            Assert.Equal(new[] { "3 días" }, Lines(2, @"{""diasSolicitados"":""3""}"));
            Assert.Equal(new[] { "Tiempo Solicitado: 2" }, Lines(6, @"{""tiempoSolicitado"":""2""}"));
            Assert.Equal(new[] { "Horas Solicitadas: 4" }, Lines(7, @"{""horaSolicitada"":""4""}"));
            // Types 14 and 16 cut the seconds off the start and end times.
            foreach (int tipo in new[] { 14, 16 })
                Assert.Equal(new[] { "Fecha Permiso: 31-01-2031", "Hora Inicio: 08:30", "Hora Fin: 13:00" },
                    Lines(tipo, @"{""fechaPermiso"":""31-01-2031"",""horaInicio"":""08:30:00"",""horaFin"":""13:00:00""}"));
            // Types 24 to 26 take year-first dates and show them as dd MMM yyyy in the current
            // culture, so the expected text is built the same way.
            string dia = new DateTime(2031, 1, 31).ToString("dd MMM yyyy");
            Assert.Equal(new[] { "Desde: " + dia, "Hasta: " + dia, "Ver documento http://x/c.pdf" },
                Lines(24, @"{""desde"":""2031-01-31"",""hasta"":""2031-01-31"",""certificado"":""http://x/c.pdf""}"));
            foreach (int tipo in new[] { 25, 26 })
                Assert.Equal(new[] { "Día Solicitado: " + dia }, Lines(tipo, @"{""diaSolicitado"":""2031-01-31""}"));
            // An unknown type, data with none of the expected keys, or text that isn't JSON each
            // give no lines and no exception.
            Assert.Empty(Lines(99, dias));
            Assert.Empty(Lines(1, "{}"));
            Assert.Empty(Lines(1, "no es json"));
        }
    }
}
