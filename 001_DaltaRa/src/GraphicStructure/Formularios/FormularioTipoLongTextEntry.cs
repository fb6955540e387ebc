/*
 * Builds a multi-line text input for one form field: a bold title label above a grey editor filled
 * with the field's current value, disabled when the field is not editable. Each text change writes
 * the editor's text back into the field object and raises valueChanged with that field as sender.
 */
using DaltaRa.Structure;
using DaltaRa.StaticValues;
using System;
using Xamarin.Forms;

namespace DaltaRa.GraphicStructure.Formularios
{
    public class FormularioTipoLongTextEntry : StackLayout
    {
        public EventHandler valueChanged;

        public FormularioTipoLongTextEntry(CampoFormulario campo)
        {
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.Orientation = StackOrientation.Vertical;


            Editor entry = new Editor()
            {
                Text = campo.valor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsEnabled = campo.editable,
                Keyboard = Keyboard.Text,
                HeightRequest = 90,
                BackgroundColor = Color.FromHex("#eeeeee")

            };

            // The field is updated before the event fires, so listeners read the new text from the
            // sender; with no subscriber the value is still stored.
            entry.TextChanged += (s, o) =>
            {
                campo.valor = entry.Text;
                if (valueChanged != null)
                    valueChanged(campo, null);
            };

            Children.Add(new StackLayout() { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { new Label() { Text = campo.titulo,TextColor=SolicitudesStaticValues.COLOR_TITULOS, FontSize = SolicitudesStaticValues.TITLE_FONT_SIZE, Margin=new Thickness(0,0,10,0), FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center }, entry } });
        }
    }
}
