/*
 * Shows a ticket and the user's photo, and draws a QR code only for an "emitido" ticket dated
 * today. The constructor stores both objects before calling setData, which reads them and may call
 * generateQr.
 */
using System;
using System.IO;
using QRCoder;
using Newtonsoft.Json;
using DaltaRa.Structure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TicketPage : ContentPage
    {
        TicketResponse ticket;
        RespuestaLoginClass usuario;

		public TicketPage(RespuestaLoginClass usuario, TicketResponse ticket)
		{
			InitializeComponent();

            this.ticket     = ticket;
            this.usuario    = usuario;
            BindingContext  = ticket;

            // DateTime.Parse uses the current culture and throws if Fecha doesn't parse, so the
            // page is not built.
            fechaText.Text  = DateTime.Parse(ticket.Fecha).ToString("dd/MM/yyyy");

            setData();
		}

        void setData()
        {
            // Uses the first attribute named "foto" in any letter case; missing user info,
            // attributes or match leaves Source null.
            profileImage.Source = usuario.loginUserInfo?.atributos?.Find(a => {
                return a.nombre.ToLower().Equals("foto");
            })?.valor;

            if (ticket.Estado.ToLower().Equals("emitido"))
            {
                // Only calendar days are compared, so any time of day today qualifies.
                if (DateTime.Parse(ticket.Fecha).Date == DateTime.Now.Date)
                {
                    generateQr();
                }
            }
        }

        void generateQr()
        {
            var qr = new QRTicketClass()
            {
                id = ticket.IdTicket,
                rut = ticket.Rut,
                fecha = ticket.Fecha,
            };

            QRCodeGenerator QR_Generator = new QRCodeGenerator();
            QRCodeData QR_Code           = QR_Generator.CreateQrCode(JsonConvert.SerializeObject(qr), QRCodeGenerator.ECCLevel.Q);
            PngByteQRCode qrCode         = new PngByteQRCode(QR_Code);
            // Each QR module is 20 pixels, and true draws the quiet-zone border.
            var bytea                    = qrCode.GetGraphic(20,true);

            // The factory opens a fresh stream over the same bytes each time the image loads.
            qrImage.Source = ImageSource.FromStream(() => new MemoryStream(bytea));
        }
	}
}
