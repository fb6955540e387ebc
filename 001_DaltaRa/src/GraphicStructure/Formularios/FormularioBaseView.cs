/*
 * Wraps one form field in a white rounded card and picks the inner editor from the field's
 * tipoDato string. The constructor builds one child view for each recognised type and subscribes
 * to that child's valueChanged. It re-raises the event through this card's own valueChanged, with
 * the edited CampoFormulario as sender, so a parent only needs to listen to the card. Label fields
 * raise no events, and a tipoDato that matches no branch leaves the frame without content.
 * setValue pushes an outside value into the child and acts only when the child is a date editor.
 */
using System;
using DaltaRa.Structure;
using Xamarin.Forms;

namespace DaltaRa.GraphicStructure.Formularios
{
    public class FormularioBaseView : Frame
    {
        /// <summary>
        /// Raised with the edited CampoFormulario as sender and null EventArgs whenever the wrapped
        /// editor reports a change; subscribers attach after construction.
        /// </summary>
        public EventHandler valueChanged;
        public CampoFormulario campo;
        /// <summary>
        /// Holds the concrete child editor so setValue can reach it later; for the file and photo
        /// types it stays null, because that view is kept only in Content.
        /// </summary>
        object detailView;
        /// <summary>
        /// The value is turned to text and parsed by DateTime.Parse under the current culture, so
        /// it must be non-null and parseable or an exception escapes; for children other than the
        /// date editor the call has no effect.
        /// </summary>
        public void setValue(object value)
        {
            if (detailView is FormularioTipoDate)
            {
                (detailView as FormularioTipoDate).setValue(DateTime.Parse(value.ToString()));
            }
        }

        public FormularioBaseView(CampoFormulario campo)
        {
            this.campo = campo;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            HasShadow = false;
            Padding = 0;
            Margin = 5;
            Padding = 10;
            BackgroundColor = Color.White;
            CornerRadius = 10;

            // tipoDato is compared with case-sensitive ordinal equality, so "Date" or "date "
            // matches no branch.
            if (campo.tipoDato.Equals("labelText"))
            {
                detailView = new FormularioTipoLabel(campo);
                Content = (detailView as FormularioTipoLabel);
            }
            else if (campo.tipoDato.Equals("date"))
            {
                detailView = new FormularioTipoDate(campo);
                (detailView as FormularioTipoDate).valueChanged += (object newCampo, EventArgs e) =>
                {
                    // The sender is the field object the child edited, and it is forwarded as the
                    // sender of this card's event.
                    campo = newCampo as CampoFormulario;
                    if (valueChanged != null)
                    {
                        valueChanged(campo, null);
                    }
                };
                Content = (detailView as FormularioTipoDate);
            }
            else if (campo.tipoDato.Equals("numericEntry") || campo.tipoDato.Equals("textEntry"))
            {
                // Numeric and free-text entries share one view, which picks the keyboard from
                // tipoDato itself.
                detailView = new FormularioTipoEntry(campo);
                (detailView as FormularioTipoEntry).valueChanged += (object newCampo, EventArgs e) =>
                {
                    campo = newCampo as CampoFormulario;
                    if (valueChanged != null)
                    {
                        valueChanged(campo, null);
                    }
                };
                Content = (detailView as FormularioTipoEntry);
            }
            else if (campo.tipoDato.Equals("tiempo"))
            {
                detailView = new FormularioTipoTime(campo);
                (detailView as FormularioTipoTime).valueChanged += (object newCampo, EventArgs e) =>
                {
                    campo = newCampo as CampoFormulario;
                    if (valueChanged != null)
                    {
                        valueChanged(campo, null);
                    }
                };
                Content = (detailView as FormularioTipoTime);
            }
            else if (campo.tipoDato.Equals("radioButtonSelection"))
            {
                detailView = new FormularioTipoRadioButton(campo);
                (detailView as FormularioTipoRadioButton).valueChanged += (object newCampo, EventArgs e) =>
                {
                    campo = newCampo as CampoFormulario;
                    if (valueChanged != null)
                    {
                        valueChanged(campo, null);
                    }
                };
                Content = (detailView as FormularioTipoRadioButton);
            }
            else if (campo.tipoDato.Equals("longTextEntry"))
            {
                detailView = new FormularioTipoLongTextEntry(campo);
                (detailView as FormularioTipoLongTextEntry).valueChanged += (object newCampo, EventArgs e) =>
                {
                    campo = newCampo as CampoFormulario;
                    if (valueChanged != null)
                    {
                        valueChanged(campo, null);
                    }
                };
                Content = (detailView as FormularioTipoLongTextEntry);
            }
            else if (campo.tipoDato.Equals("fileSelection") || campo.tipoDato.Equals("photoSelection") || campo.tipoDato.Equals("filePhotoSelection"))
            {
                // The three file and photo types share one view, which shows the file button, the
                // camera button or both depending on tipoDato.
                FormularioTipoFile formularioTipoFile = new FormularioTipoFile(campo);
                formularioTipoFile.valueChanged += (object newCampo, EventArgs e) =>
                {
                    campo = newCampo as CampoFormulario;
                    if (valueChanged != null)
                    {
                        valueChanged(campo, null);
                    }
                };
                Content = formularioTipoFile;
            }
        }
    }
}
