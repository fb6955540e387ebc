/*
 * Shows a time form field as a bold title with a 24-hour picker on the same row. The picker starts
 * at the stored time, or at the current time of day when nothing is stored. The chosen time is
 * written back, and valueChanged raised, only when the picker loses focus.
 */
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using System;
using Xamarin.Forms;

namespace DaltaRa.GraphicStructure.Formularios
{
    public class FormularioTipoTime : StackLayout
    {
        public EventHandler valueChanged;
        public FormularioTipoTime(CampoFormulario campo)
        {
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.Orientation = StackOrientation.Vertical;

            TimePicker timePicker = new TimePicker
            {
                Time = string.IsNullOrEmpty(campo.valor) ? DateTime.Now.TimeOfDay : TimeSpan.Parse(campo.valor),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsEnabled = campo.editable,

            };
            timePicker.Format = "HH:mm";
            timePicker.Unfocused += (s, o) =>
            {
                // TimeSpan.ToString yields the invariant form, e.g. 14:30:00, which TimeSpan.Parse
                // reads back when the view is rebuilt.
                campo.valor = timePicker.Time.ToString();
                if (valueChanged != null)
                    valueChanged(campo, null);
            };

            Children.Add(new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { new Label() { Text = campo.titulo, TextColor = SolicitudesStaticValues.COLOR_TITULOS, FontSize = SolicitudesStaticValues.TITLE_FONT_SIZE, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand}, timePicker } });
        }
    }
}
