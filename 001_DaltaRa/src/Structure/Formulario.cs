/*
 * Holds nombreFormulario and instruccion strings and a fields list of CampoFormulario, which is
 * null until assigned.
 */
using System.Collections.Generic;

namespace DaltaRa.Structure
{
    public class Formulario
    {
        public string nombreFormulario { get; set; }
        public string instruccion { get; set; }
        public List<CampoFormulario> fields { get; set; }
    }
}
