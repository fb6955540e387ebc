/*
 * Lays out a whole form by wrapping each field in a FormularioBaseView, stacked in field order,
 * and reruns one dependency pass whenever a field reports a change. The pass can compute a target
 * field's value through FormularioFunctions from listed labels or constants, then recomputes every
 * field's visibility from a condition expression filled with another field's current value. It
 * also runs once after construction to set initial visibility.
 */
using DynamicExpresso;
using DaltaRa.Controls;
using DaltaRa.Manager;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DaltaRa.GraphicStructure.Formularios
{
    public class FormularioView : StackLayout
    {
        private Formulario formulario;
        public List<FormularioBaseView> camposView = new List<FormularioBaseView>();

        public FormularioView(Formulario formulario)
        {
            this.formulario = formulario;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            setCampos();
        }

        private void setCampos()
        {
            foreach (CampoFormulario f in formulario.fields)
                setCampo(f);

            // Passing null skips the derived-value step and only sets the initial visibility of
            // every field.
            checkCondicionales(null);

        }

        private void setCampo(CampoFormulario campo)
        {
            FormularioBaseView baseView = new FormularioBaseView(campo);
            baseView.valueChanged += (s, o) =>
            {
                campo = baseView.campo;
                checkCondicionales(baseView);
            };
            camposView.Add(baseView);
            Children.Add(baseView);

        }

        private void checkCondicionales(FormularioBaseView campoViewChanged)
        {
            try
            {
                if (campoViewChanged != null && campoViewChanged.campo.changeOtherWhenValueChanged != null)
                {
                    // fromLabels is comma-separated; numeric entries are passed as literals and
                    // the others name fields whose current value is used, e.g. "precio,2" gives
                    // [precio's value, "2"].
                    string[] labels = campoViewChanged.campo.changeOtherWhenValueChanged.fromLabels.Split(',');
                    List<string> valuesElements = new List<string>();
                    foreach (string label in labels)
                    {
                        if (GenericManager.isNumeric(label))
                            valuesElements.Add(label);
                        else
                            valuesElements.Add(camposView.Find(c => c.campo.label.Equals(label)).campo.valor);
                    }

                    object result = FormularioFunctions.getValue(campoViewChanged.campo.changeOtherWhenValueChanged.function, valuesElements);

                    FormularioBaseView baseViewToSet = camposView.Find(c => c.campo.label.Equals(campoViewChanged.campo.changeOtherWhenValueChanged.toLabel));

                    // A null result leaves the target field untouched.
                    if (result != null)
                        baseViewToSet.setValue(result);
                }

                foreach (FormularioBaseView campoView in camposView)
                {
                    if (campoView.campo.visibleCondition != null)
                    {
                        if (!string.IsNullOrEmpty(campoView.campo?.visibleCondition?.condition))
                        {
                            FormularioBaseView conditionView = camposView.Find(c => c.campo.label.Equals(campoView.campo.visibleCondition.conditionElement));
                            if (conditionView != null)
                            {
                                Interpreter interpreter = new Interpreter();

                                // The condition is a format string whose {0} receives the
                                // controlling field's raw value, e.g. "{0} > 5" with value 8
                                // becomes "8 > 5", which DynamicExpresso evaluates to true.
                                string stringToCalc = string.Format(campoView.campo.visibleCondition.condition, conditionView.campo.valor);
                                bool isVisible = bool.Parse(interpreter.Parse(stringToCalc).Invoke().ToString());

                                campoView.IsVisible = isVisible;
                            }
                            else
                                campoView.IsVisible = true;
                        }
                        else
                            campoView.IsVisible = true;
                    }
                    else
                        campoView.IsVisible = true;
                }
            }
            catch (Exception)
            {
                // Any exception, such as an unknown label or a result that is not a boolean, ends
                // the pass there; fields not yet reached keep their previous visibility.
                App.Current.MainPage.DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
            }
        }
    }
}
