/*
 * Describes one field of a dynamic form: its label, data type, value and options, plus rules for
 * visibility, changes to other fields and validation. It can check whether its own value is
 * acceptable.
 */
using System;
using System.Collections.Generic;

namespace DaltaRa.Structure
{
    public class CampoFormulario
    {
        public string label { get; set; }
        public string titulo { get; set; }
        public object descripcion { get; set; }
        public string tipoDato { get; set; }
        public bool obligatorio { get; set; }
        public bool editable { get; set; }
        public string valor { get; set; }
        public List<OptionValue> values { get; set; }
        public Condition visibleCondition { get; set; }
        public ChangeOtherWhenValueChanged changeOtherWhenValueChanged { get; set; }
        public ValidateCondition validateCondition { get; set; }

        /// <summary>
        /// Optional fields always pass. A required field fails when valor is null or empty. If
        /// tipoDato is numericEntry, the value must also parse as a double, so abc fails and 12
        /// passes. Other required types pass with any text. tipoDato must not be null for a filled
        /// required field.
        /// </summary>
        public bool campoValido()
        {
            if (obligatorio)
            {
                if (string.IsNullOrEmpty(valor))
                {
                    return false;
                }
                else
                {
                    if (tipoDato.Equals("numericEntry"))
                    {
                        double valorNumerico;
                        return double.TryParse(valor, out valorNumerico);
                    }
                }
            }
            return true;
        }
    }

    public class ValidateCondition
    {
        public string function { get; set; }
        public string labels { get; set; }
        public string errorMessage { get; set; }
    }

    public class ChangeOtherWhenValueChanged
    {
        public string function { get; set; }
        public string fromLabels { get; set; }
        public string toLabel { get; set; }
    }

    public class OptionValue
    {
        public string value { get; set; }
    }

    public class Condition
    {
        public string conditionElement { get; set; }
        public string condition { get; set; }
    }
}
