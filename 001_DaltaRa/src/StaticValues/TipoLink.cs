/*
 * Distinct integer codes for kinds of linked content, running from image (1) through PDF (8).
 */
namespace DaltaRa.StaticValues
{
    public static class TipoLink
    {
        public static int IMAGEN = 1;
        public static int AUDIO = 2;
        public static int VIDEO = 3;
        public static int LINK_INTERNO = 4;
        public static int MAPA = 5;
        public static int LINK_EXTERNO = 6; 
        public static int EMOJI = 7;
        public static int PDF = 8;
    }
}
