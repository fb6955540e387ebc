/*
 * Shows a boolean field as a bold title with a CheckBox beside it and stores the state as text in
 * campo.valor. Toggling rewrites valor and raises valueChanged with the field as sender.
 */
using System;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using Xamarin.Forms;

namespace DaltaRa.GraphicStructure.Formularios
{
    public class FormularioTipoCheckbox : StackLayout
    {
        public EventHandler valueChanged;
        CampoFormulario campo;

        public FormularioTipoCheckbox(CampoFormulario campo)
        {
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            Orientation = StackOrientation.Horizontal;
            this.campo = campo;

            // The box starts checked only when valor equals "True" ignoring case; null, empty or
            // any other text starts unchecked. IsEnabled follows campo.editable.
            CheckBox checkbox = new CheckBox { IsChecked = bool.TrueString.Equals(campo.valor, StringComparison.OrdinalIgnoreCase), IsEnabled = campo.editable };
            checkbox.CheckedChanged += (object s, CheckedChangedEventArgs o) =>
            {
                // Writes "True" or "False", which the case-insensitive check above reads back on
                // the next construction.
                campo.valor = checkbox.IsChecked.ToString();
                if (valueChanged != null)
                {
                    valueChanged(campo, null);
                }
            };

            this.Children.Add(new Label()
            {
                Text = campo.titulo,
                TextColor = SolicitudesStaticValues.COLOR_TITULOS,
                FontSize = SolicitudesStaticValues.TITLE_FONT_SIZE,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            });
            this.Children.Add(checkbox);
        }
    }
}
