/*
 * Shared constants. TipoFormulario maps each form field kind to the string key that identifies it,
 * and TipoSolicitud gives each request kind a fixed numeric code.
 */
using System;

namespace DaltaRa.StaticValues
{
    public static class TipoFormulario
    {
        public const String TIPO_LABEL = "labelText";
        public const String TIPO_NUMERIC_ENTRY = "numericEntry";
        public const String TIPO_TEXT_ENTRY = "textEntry";
        public const String TIPO_LONG_TEXT_ENTRY = "longTextEntry";
        public const String TIPO_DATE = "date";
        public const String TIPO_TIME = "tiempo";
        public const String TIPO_RADIO_BUTTON = "radioButtonSelection";
        public const String TIPO_FILE = "fileSelection";
        public const String TIPO_FILE_PHOTO = "filePhotoSelection";
        public const String TIPO_PHOTO = "photoSelection";
    }

    /// <summary>
    /// The codes are explicit and non-contiguous: they run 1 to 7, jump to 14 and 16, then 23 to
    /// 26. A new member therefore needs its own explicit number, and casting an unlisted integer
    /// yields a value with no name.
    /// </summary>
    public enum TipoSolicitud
    {
        FERIADO_LEGAL = 1,
        DIAS_ADMINISTRATIVOS = 2,
        DEFUNCION_MADRE = 3,
        NACIMIENTO_HIJO = 4,
        MATRIMONIO = 5,
        COMPENSATORIO = 6,
        VIERNES_CONCILIATORIO = 7,
        SIN_GOCE_SUELDO = 14,
        CON_RECUPERACION = 16,
        DEFUNCION_HIJO = 23,
        DEFUNCION_HIJO_GESTACION = 24,
        ENTRE_FERIADOS = 25,
        DESCANSO_REPARATORIO = 26
    }
}
