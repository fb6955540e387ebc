/*
 * Displays a read-only field as one row, with the bold title filling the width and the value
 * pushed to the right edge. No events are raised, since nothing here can be edited.
 */
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using Xamarin.Forms;

namespace DaltaRa.GraphicStructure.Formularios
{
    public class FormularioTipoLabel : StackLayout
    {
        public FormularioTipoLabel(CampoFormulario campo)
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Orientation = StackOrientation.Vertical;

            // The inner horizontal row keeps title and value on one line inside the vertical outer
            // layout.
            StackLayout innerLy = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            innerLy.Children.Add(new Label()
            {
                Text = campo.titulo,
                TextColor = SolicitudesStaticValues.COLOR_TITULOS,
                FontSize = SolicitudesStaticValues.TITLE_FONT_SIZE,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            });
            // Requires a non-null valor; calling ToString on null throws NullReferenceException
            // during construction.
            innerLy.Children.Add(new Label()
            {
                Text = campo.valor.ToString(),
                TextColor = SolicitudesStaticValues.COLOR_TITULOS,
                FontSize = SolicitudesStaticValues.TITLE_FONT_SIZE,
                Margin = new Thickness(0, 0, 5, 0),
                HorizontalOptions = LayoutOptions.End,
            });

            this.Children.Add(innerLy);
        }
    }
}
