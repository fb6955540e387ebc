/*
 * Presents a multi-select form field as radio buttons and keeps the selection in the field's value
 * as a JSON array of option values. The array is read once at construction to pre-check buttons;
 * each check or uncheck then updates the list, re-serialises it into the field and raises
 * valueChanged.
 */
using Newtonsoft.Json;
using DaltaRa.Structure;
using DaltaRa.StaticValues;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DaltaRa.GraphicStructure.Formularios
{
    public class FormularioTipoRadioMulti : StackLayout
    {
        public EventHandler valueChanged;
        private CampoFormulario campo;
        private List<String> listaSelected = new List<string>();
        public FormularioTipoRadioMulti(CampoFormulario campo)
        {
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.Orientation = StackOrientation.Vertical;
            this.campo = campo;

            Children.Add(new Label() { Text = campo.titulo, HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = SolicitudesStaticValues.COLOR_TITULOS, FontSize = SolicitudesStaticValues.TITLE_FONT_SIZE, FontAttributes = FontAttributes.Bold });
            // A null or empty value leaves the list empty, so nothing starts checked; otherwise it
            // must be a JSON string array, e.g. ["A","C"].
            if (!string.IsNullOrEmpty(campo.valor))
                listaSelected = JsonConvert.DeserializeObject<List<string>>(campo.valor);

            foreach (OptionValue v in campo.values)
                addOption(v);
        }

        private void addOption(OptionValue option)
        {
            RadioButton r = new RadioButton { Content = option.value, FontSize = 15, TextColor = SolicitudesStaticValues.COLOR_TITULOS, IsChecked = listaSelected.Contains(option.value) };
            r.CheckedChanged += (s, o) =>
            {
                if (r.IsChecked)
                    listaSelected.Add(option.value);
                else
                    listaSelected.Remove(option.value);

                campo.valor = JsonConvert.SerializeObject(listaSelected);

                if (valueChanged != null)
                    valueChanged(campo, null);
            };
            // Wrapping each button in its own StackLayout gives it a separate parent, so the
            // buttons are not one exclusive group and several can stay checked.
            Children.Add(new StackLayout { Children = { r } });
        }


    }
}
