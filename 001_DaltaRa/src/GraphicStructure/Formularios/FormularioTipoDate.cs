/*
 * Renders a date field as a bold title beside a DatePicker and keeps the field's valor as text in
 * SolicitudesStaticValues.DATE_FORMAT. The constructor sets a null valor to today's date. It seeds
 * the picker from valor when valor parses exactly in that format, and shows today otherwise. Each
 * date the user selects is written back into the shared CampoFormulario and announced through
 * valueChanged. setValue lets the surrounding card replace the shown date after construction.
 */
using System;
using System.Globalization;
using DaltaRa.Interfaces;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using Xamarin.Forms;

namespace DaltaRa.GraphicStructure.Formularios
{
    public class FormularioTipoDate : StackLayout
    {
        public EventHandler valueChanged;
        CampoFormulario campo;
        /// <summary>
        /// The instance from this initialiser is replaced in the constructor, so setValue works on
        /// the picker built there.
        /// </summary>
        DatePicker datePicker = new DatePicker();

        public void setValue(DateTime date)
        {

            datePicker.DateSelected -= (object s, DateChangedEventArgs o) =>
            {

            };
            datePicker.Date = date;

            datePicker.DateSelected += (object s, DateChangedEventArgs o) =>
            {
                campo.valor = datePicker.Date.ToString(SolicitudesStaticValues.DATE_FORMAT);
                if (valueChanged != null)
                {
                    valueChanged(campo, null);
                }
            };
        }

        public FormularioTipoDate(CampoFormulario campo)
        {
            this.campo = campo;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Orientation = StackOrientation.Vertical;
            DateTime initialDate = DateTime.Now;
            // Null means no value yet; it is filled with today's date in DATE_FORMAT, so the field
            // carries a value even if the user never touches the picker.
            if (campo.valor == null)
            {
                campo.valor = DateTime.Now.ToString(SolicitudesStaticValues.DATE_FORMAT);
                if (valueChanged != null)
                {
                    valueChanged(campo, null);
                }
            }

            // An empty or wrongly formatted valor stays unchanged in the field while the picker
            // shows today, so the two can disagree until the user picks a date.
            if (!string.IsNullOrEmpty(campo.valor) && DateTime.TryParseExact(campo.valor, SolicitudesStaticValues.DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fecha))
            {
                initialDate = fecha;
            }

            datePicker = new Xamarin.Forms.DatePicker
            {
                Date = initialDate,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsEnabled = campo.editable,
                Format = SolicitudesStaticValues.DATE_FORMAT
            };

            datePicker.DateSelected += (object s, DateChangedEventArgs o) =>
            {
                // Formatting with the same DATE_FORMAT used for the exact parse keeps valor
                // readable when the view is built again.
                campo.valor = datePicker.Date.ToString(SolicitudesStaticValues.DATE_FORMAT);
                if (valueChanged != null)
                {
                    valueChanged(campo, null);
                }
            };


            StackLayout stackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
            };
            stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

            Label label = new Label()
            {
                Text = campo.titulo,
                TextColor = SolicitudesStaticValues.COLOR_TITULOS,
                FontSize = SolicitudesStaticValues.TITLE_FONT_SIZE,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            stackLayout.Children.Add(label);
            stackLayout.Children.Add(datePicker);

            Children.Add(stackLayout);
        }
    }
}
