/*
 * A request record holding who made it, its type, state, actions and a JSON data string.
 * getListaValores reads that JSON and, by idTipoSolicitud, builds display lines such as days, from
 * and to dates, hours and a document link. getValoresString joins the text of those lines. Parsing
 * errors never escape: the list stops where the error happened.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DaltaRa.Structure
{
    public class SolicitudJefatura
    {
        public List<AccionSolicitud> acciones { get; set; }
        public int idSolicitud { get; set; }
        public int idEmpresa { get; set; }
        public string idUsuario { get; set; }
        public int idTipoSolicitud { get; set; }
        public string data { get; set; }
        public DateTime fechaCreacion { get; set; }
        public string tituloSolicitud { get; set; }
        public string state { get; set; }
        public string nombres { get; set; }
        public string apellidos { get; set; }

        /// <summary>
        /// Each supported type reads fixed keys from data. Unknown types, an empty object {} or
        /// data that is not a JSON object yield an empty list. Entries are added one at a time
        /// inside the try, so a missing key stops the method with the lines built so far. For
        /// example, type 2 with diasSolicitados but no desde returns only the days line.
        /// </summary>
        public List<ValorSolicitudJefatura> getListaValores()
        {
            var lista = new List<ValorSolicitudJefatura>();
            try
            {
                var dataJson = JObject.Parse(this.data);
                // HasValues is false for an object with no properties, which skips every branch.
                if (dataJson.HasValues)
                {
                    // Types 1 and 2 both show days, from and to. They differ only in that type 1
                    // tolerates a missing desde, which prints as a bare Desde: because
                    // concatenating null adds nothing.
                    if (this.idTipoSolicitud == 2)
                    {
                        lista.Add(new ValorSolicitudJefatura(dataJson.GetValue("diasSolicitados").ToString() + " días"));
                        lista.Add(new ValorSolicitudJefatura("Desde: " + dataJson.GetValue("desde").ToString()));
                        lista.Add(new ValorSolicitudJefatura("Hasta: " + dataJson.GetValue("hasta").ToString()));
                    }
                    else if (this.idTipoSolicitud == 1)
                    {
                        lista.Add(new ValorSolicitudJefatura(dataJson.GetValue("diasSolicitados").ToString() + " días"));
                        lista.Add(new ValorSolicitudJefatura("Desde: " + dataJson.GetValue("desde")?.ToString()));
                        lista.Add(new ValorSolicitudJefatura("Hasta: " + dataJson.GetValue("hasta").ToString()));
                    }
                    else if (this.idTipoSolicitud == 3)
                    {
                        // Here too desde may be missing, but hasta and certificado may not.
                        lista.Add(new ValorSolicitudJefatura("Desde: " + dataJson.GetValue("desde")?.ToString()));
                        lista.Add(new ValorSolicitudJefatura("Hasta: " + dataJson.GetValue("hasta").ToString()));
                        // Document entries keep the fixed text Ver documento in valor and put the
                        // certificado value in url with esUrl set; types 3, 4, 23 and 24 each add
                        // one.
                        lista.Add(new ValorSolicitudJefatura()
                        {
                            valor = "Ver documento",
                            esUrl = true,
                            url = dataJson.GetValue("certificado").ToString()
                        });
                    }
                    else if (this.idTipoSolicitud == 4)
                    {
                        lista.Add(new ValorSolicitudJefatura("Desde: " + dataJson.GetValue("desde").ToString()));
                        lista.Add(new ValorSolicitudJefatura("Hasta: " + dataJson.GetValue("hasta").ToString()));
                        lista.Add(new ValorSolicitudJefatura()
                        {
                            valor = "Ver documento",
                            esUrl = true,
                            url = dataJson.GetValue("certificado").ToString()
                        });

                    }
                    else if (this.idTipoSolicitud == 5)
                    {
                        lista.Add(new ValorSolicitudJefatura("Desde: " + dataJson.GetValue("desde").ToString()));
                        lista.Add(new ValorSolicitudJefatura("Hasta: " + dataJson.GetValue("hasta").ToString()));
                    }
                    else if (this.idTipoSolicitud == 6)
                    {
                        // Types 6 and 7 show a single value as stored, with no formatting.
                        lista.Add(new ValorSolicitudJefatura("Tiempo Solicitado: " + dataJson.GetValue("tiempoSolicitado").ToString()));
                    }
                    else if (this.idTipoSolicitud == 7)
                    {
                        lista.Add(new ValorSolicitudJefatura("Horas Solicitadas: " + dataJson.GetValue("horaSolicitada").ToString()));
                    }
                    else if (this.idTipoSolicitud == 14)
                    {
                        lista.Add(new ValorSolicitudJefatura("Fecha Permiso: " + dataJson.GetValue("fechaPermiso").ToString()));
                        // Hour values go through TimeSpan.Parse and the hh:mm format, so 08:30:00
                        // shows as 08:30; a value that does not parse ends the method here.
                        lista.Add(new ValorSolicitudJefatura("Hora Inicio: " + TimeSpan.Parse(dataJson.GetValue("horaInicio").ToString()).ToString(@"hh\:mm")));
                        lista.Add(new ValorSolicitudJefatura("Hora Fin: " + TimeSpan.Parse(dataJson.GetValue("horaFin").ToString()).ToString(@"hh\:mm")));
                    }
                    else if (this.idTipoSolicitud == 16)
                    {
                        lista.Add(new ValorSolicitudJefatura("Fecha Permiso: " + dataJson.GetValue("fechaPermiso").ToString()));
                        lista.Add(new ValorSolicitudJefatura("Hora Inicio: " + TimeSpan.Parse(dataJson.GetValue("horaInicio").ToString()).ToString(@"hh\:mm")));
                        lista.Add(new ValorSolicitudJefatura("Hora Fin: " + TimeSpan.Parse(dataJson.GetValue("horaFin").ToString()).ToString(@"hh\:mm")));
                    }
                    else if (this.idTipoSolicitud == 23)
                    {
                        lista.Add(new ValorSolicitudJefatura("Desde: " + dataJson.GetValue("desde").ToString()));
                        lista.Add(new ValorSolicitudJefatura("Hasta: " + dataJson.GetValue("hasta").ToString()));
                        lista.Add(new ValorSolicitudJefatura()
                        {
                            valor = "Ver documento",
                            esUrl = true,
                            url = dataJson.GetValue("certificado").ToString()
                        });
                    }
                    else if (this.idTipoSolicitud == 24)
                    {
                        // Dates are parsed with the current culture and shown as day, abbreviated
                        // month name and year, with the month name also taken from the current
                        // culture.
                        lista.Add(new ValorSolicitudJefatura("Desde: " + DateTime.Parse(dataJson.GetValue("desde").ToString()).ToString("dd MMM yyyy")));
                        lista.Add(new ValorSolicitudJefatura("Hasta: " + DateTime.Parse(dataJson.GetValue("hasta").ToString()).ToString("dd MMM yyyy")));
                        lista.Add(new ValorSolicitudJefatura()
                        {
                            valor = "Ver documento",
                            esUrl = true,
                            url = dataJson.GetValue("certificado").ToString()
                        });
                    }
                    else if (this.idTipoSolicitud == 25)
                    {
                        // Types 25 and 26 show one requested day in the same date form.
                        lista.Add(new ValorSolicitudJefatura("Día Solicitado: " + DateTime.Parse(dataJson.GetValue("diaSolicitado").ToString()).ToString("dd MMM yyyy")));
                    }
                    else if (this.idTipoSolicitud == 26)
                    {
                        lista.Add(new ValorSolicitudJefatura("Día Solicitado: " + DateTime.Parse(dataJson.GetValue("diaSolicitado").ToString()).ToString("dd MMM yyyy")));
                    }
                }
            }
            catch
            {
                // Error al reconocer valores del request
            }

            // Returned even after an exception, holding whatever was added before it.
            return lista;
        }

        /// <summary>
        /// Appends each line's valor followed by a newline, so the result ends with one. Document
        /// entries add only Ver documento, not their url, and an empty list gives an empty string.
        /// </summary>
        public string getValoresString()
        {
            var lista = getListaValores();
            var valores = "";
            foreach (var val in lista)
            {
                valores = valores + val.valor + Environment.NewLine;
            }
            return valores;
        }
    }

    /// <summary>
    /// One display line of a request: either plain text, or a link whose text is valor and whose
    /// target is url when esUrl is true.
    /// </summary>
    public class ValorSolicitudJefatura
    {
        public string valor { get; set; }
        public string url { get; set; }
        public bool esUrl { get; set; }

        /// <summary>
        /// Used with object initializers for link entries.
        /// </summary>
        public ValorSolicitudJefatura() { }

        /// <summary>
        /// Plain-text line, with url left null.
        /// </summary>
        public ValorSolicitudJefatura(string valor)
        {
            this.valor = valor;
            this.esUrl = false;
        }
    }
}
