/*
 * Linker-preserved data class with a comment id, userId, userName, image URL string, idContenido,
 * text and fechaPublicacion.
 */
using Xamarin.Forms.Internals;

using System;

namespace DaltaRa.Structure
{
    [Preserve(AllMembers = true)]
    public class Comentario
    {
        public int idComentario { get; set; }

        public String userId { get; set; }

        public String userName { get; set; }

        public String urlimagen { get; set; }

        public int idContenido { get; set; }

        public String texto { get; set; }

        /// <summary>
        /// If this is never set, it keeps the DateTime default, DateTime.MinValue.
        /// </summary>
        public DateTime fechaPublicacion { get; set; }
    }
}
