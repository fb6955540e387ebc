/*
 * Seven named states, including showing news and awaiting a survey reply.
 */
namespace DaltaRa.Helpers
{
    public enum Estado
    {
        SiNo,
        OtraNoticia,
        Evento,
        MostrandoNoticia,
        EsperandoRespuestaEncuesta,
        MostrarSiguiente,
        EsperandoOtraNoticia
    }
}
