/*
 * Holds one content item with its comments and links, and lets views follow its likes. Only
 * usuarioLike and cantidadLikes raise PropertyChanged, so changes to other properties are not
 * pushed to bound views. Both helper methods pick a media link by its link type, and link must be
 * set before either is called, because foreach over a null list throws.
 */
using DaltaRa.StaticValues;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms.Internals;

namespace DaltaRa.Structure
{
    [Preserve(AllMembers = true)]
    public class Contenido : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Int32 idContenido { get; set; }
        public Int32 idEmpresa { get; set; }
        public Int32 cupo { get; set; }
        public Boolean requiereAprobacion { get; set; }
        public Boolean esDiario { get; set; }
        public Boolean excluyente { get; set; }
        public Int32 cantidadSolicitudes { get; set; }
        public Boolean? usuarioSolicitado { get; set; }
        public Boolean usuarioSolicitadoCategoria { get; set; }
        public String titulo { get; set; }
        public String gancho { get; set; }
        public String cuerpo { get; set; }
        public String bajada { get; set; }
        public DateTime fechaPublicacion { get; set; }
        public DateTime vigenciaDesde { get; set; }
        public DateTime vigenciaHasta { get; set; }
        public Boolean activo { get; set; }
        public Boolean notificar { get; set; }
        public Boolean permiteComentarios { get; set; }
        public String referencia { get; set; }
        public Int32 idTipoContenido { get; set; }
        public Int32 idTipoContenidoNavigation { get; set; }

        public List<Comentario> comentario { get; set; }
        public List<Link> link { get; set; }
        
        private bool _usuarioLike;
        public bool usuarioLike
        {
            get { return _usuarioLike; }
            // The string passed here must match the property name for bindings to pick up the
            // change.
            set { _usuarioLike = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("usuarioLike")); }
        }
        private int _cantidadLikes;
        public int cantidadLikes
        {
            get { return _cantidadLikes; }
            set { _cantidadLikes = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("cantidadLikes")); }
        }

        #region mtod utiles
        public String GetUrlImagen()
        {
            // Returns the valor of the first image link in list order, and later image links are
            // ignored.
            foreach (Link l in link)
            {
                if (l.idTipoLink == TipoLink.IMAGEN)
                {
                    return l.valor;
                }
            }
            // An empty string, not null, means no image link exists.
            return "";
        }

        /// <summary>
        /// Video outranks image. For links [IMAGEN, VIDEO], the first pass returns the VIDEO link
        /// even though the image comes first.
        /// </summary>
        public Link GetLinkPrincipal()
        {
            foreach (Link l in link)
            {
                if (l.idTipoLink == TipoLink.VIDEO)
                {
                    return l;
                }
            }
            // Reached only when no video link exists.
            foreach (Link l in link)
            {
                if (l.idTipoLink == TipoLink.IMAGEN)
                {
                    return l;
                }
            }
            // Null when the list holds neither a video nor an image link, including when it is
            // empty.
            return null;
        }
        #endregion
    }
}
