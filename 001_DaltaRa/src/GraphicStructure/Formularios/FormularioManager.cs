/*
 * Static class exposing a single crearFormulario entry point that accepts a Formulario.
 */
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using Xamarin.Forms;

namespace DaltaRa.GraphicStructure.Formularios
{
    public static class FormularioManager
    {
        public static void crearFormulario(Formulario formulario)
        {
        }
    }
}
