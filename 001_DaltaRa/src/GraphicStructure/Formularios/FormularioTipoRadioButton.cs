/*
 * Renders a single-choice form field as a bold title followed by one radio button per option,
 * pre-checking the option whose value matches the field's current value. Selecting a button stores
 * its option value in the field and raises valueChanged.
 */
using DaltaRa.Structure;
using DaltaRa.StaticValues;
using System;
using Xamarin.Forms;

namespace DaltaRa.GraphicStructure.Formularios
{
    public class FormularioTipoRadioButton : StackLayout
    {
        public EventHandler valueChanged;
        private CampoFormulario campo;
        public FormularioTipoRadioButton(CampoFormulario campo)
        {
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.Orientation = StackOrientation.Vertical;
            this.campo = campo;

            Children.Add(new Label() { Text = campo.titulo, HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = SolicitudesStaticValues.COLOR_TITULOS, FontSize = SolicitudesStaticValues.TITLE_FONT_SIZE, FontAttributes = FontAttributes.Bold });

            foreach (OptionValue v in campo.values)
                addOption(v);
        }

        private void addOption(OptionValue option)
        {
            // The match is an exact, case-sensitive string comparison, so a stored value differing
            // only in case leaves every button unchecked.
            RadioButton r = new RadioButton { Content = option.value, FontSize = 15, TextColor = SolicitudesStaticValues.COLOR_TITULOS, IsChecked = option.value.Equals(campo.valor) };
            r.CheckedChanged += (s, o) =>
            {
                // All buttons share this layout as parent and form one exclusive group, so
                // unchecking the old choice also fires here; only the newly checked button acts.
                if (r.IsChecked)
                    if (valueChanged != null)
                    {
                        campo.valor = option.value;
                        valueChanged(campo, null);
                    }
            };
            Children.Add(r);
        }


    }
}
