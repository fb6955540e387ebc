/*
 * Shows a text field as a bold title followed by an Entry; the Entry takes the remaining width and
 * aligns its text to the right. The numeric keyboard is offered only when tipoDato is exactly
 * "numericEntry". Edits are written straight into the CampoFormulario that was passed in, on every
 * text change, and then announced through valueChanged.
 */
using System;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using Xamarin.Forms;

namespace DaltaRa.GraphicStructure.Formularios
{
    public class FormularioTipoEntry : StackLayout
    {
        public EventHandler valueChanged;
        public FormularioTipoEntry(CampoFormulario campo)
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Orientation = StackOrientation.Vertical;

            Entry entry = new Entry()
            {
                Text = campo.valor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsEnabled = campo.editable,
                HorizontalTextAlignment = TextAlignment.End,
                Keyboard = campo.tipoDato.Equals("numericEntry") ? Keyboard.Numeric : Keyboard.Text
            };

            // Fires on every text change, so valor mirrors the box and listeners get one event per
            // edit rather than one per finished entry.
            entry.TextChanged += (object s, TextChangedEventArgs o) =>
                   {
                       campo.valor = entry.Text;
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

            // The label keeps its natural width with a 10-unit gap on its right, leaving the rest
            // of the row to the entry.
            Label label = new Label()
            {
                Text = campo.titulo,
                TextColor = SolicitudesStaticValues.COLOR_TITULOS,
                FontSize = SolicitudesStaticValues.TITLE_FONT_SIZE,
                Margin = new Thickness(0, 0, 10, 0),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
            };

            stackLayout.Children.Add(label);
            stackLayout.Children.Add(entry);


            Children.Add(stackLayout);
        }
    }
}
