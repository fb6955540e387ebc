/*
 * Content item shown in a widget zone: title, publication date, image, body, pinned flag, link
 * details, attached links, and the current user's like state with the like count. Preserve keeps
 * all its members through linking.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace DaltaRa.Structure
{
    [Preserve(AllMembers = true)]
    public class Widget
    {
        public int idcontenido { get; set; }
        public string titulo { get; set; }
        public DateTime fechaPublicacion { get; set; }
        public string imageUrl { get; set; }
        public string cuerpo { get; set; }
        public bool fijado { get; set; }
        public string urlLink { get; set; }
        public int tipoLink { get; set; }
        public int funcionalidad { get; set; }
        public List<Link> link { get; set; }
        public bool usuarioLike { get; set; }
        public int cantidadLikes { get; set; }

        public Link GetLinkPortada()
        {
            return null;
        }
    }
}
