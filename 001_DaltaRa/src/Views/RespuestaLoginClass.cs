using System.Collections.Generic;
using DaltaRa.Structure;

namespace DaltaRa.Views
{
    /// <summary>
    /// The login answer, stored as JSON by FileManager: the session token (a JWT) and the user.
    /// </summary>
    public class RespuestaLoginClass
    {
        public string token { get; set; }
        public LoginUserInfo loginUserInfo { get; set; }
    }

    public class LoginUserInfo
    {
        public string userId { get; set; }
        public string email { get; set; }
        public int idEmpresa { get; set; }
        public string foto { get; set; }
        public string nombres { get; set; }
        public string apellidos { get; set; }
        public string rut { get; set; }
        public string telefono { get; set; }
        public List<Atributo> atributos { get; set; }
    }
}
