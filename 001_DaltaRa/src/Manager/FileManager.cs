/*
 * Persists small pieces of app state as named text files through the platform ISaveAndLoad
 * service: the logged-in user's JSON, the holiday list, and a marker that the introduction was
 * shown. Every method catches its own exceptions, so readers fall back to null, an empty list or
 * false, and writers silently do nothing. WriteInfoUsuario stores its text as given, so that text
 * must be JSON for RespuestaLoginClass for GetInfoUsuario to read it back.
 */
using Newtonsoft.Json;
using DaltaRa.Controls;
using DaltaRa.StaticValues;
using DaltaRa.Views;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DaltaRa.Manager
{
    public static class FileManager
    {
        public static RespuestaLoginClass GetInfoUsuario()
        {
            try
            {
                string datos = DependencyService.Get<ISaveAndLoad>().LoadText("AlteNoMas.User.txt");
                // A missing file, returned as null text, means no saved user.
                if (datos != null)
                {
                    return JsonConvert.DeserializeObject<RespuestaLoginClass>(datos, StaticData.JSON_SETTINGS);
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void WriteListFeriados(List<FechaFeriado> data)
        {
            try
            {
                String listaFeriados = JsonConvert.SerializeObject(data);
                DependencyService.Get<ISaveAndLoad>().SaveText("AlteNoMas.Feriados.txt", listaFeriados);
            }
            catch (Exception)
            {
                /* No se pudo guardar el resultado */
            }
        }

        public static List<FechaFeriado> getListFeriados()
        {
            try
            {
                String data = DependencyService.Get<ISaveAndLoad>().LoadText("AlteNoMas.Feriados.txt");
                // A load or parse failure ends in the catch, which turns it into an empty list.
                return JsonConvert.DeserializeObject<List<FechaFeriado>>(data, StaticData.JSON_SETTINGS);
            }
            catch (Exception)
            {
                return new List<FechaFeriado>();
            }
        }

        public static void WriteInfoUsuario(string data)
        {
            try
            {
                DependencyService.Get<ISaveAndLoad>().SaveText("AlteNoMas.User.txt", data);
            }
            catch (Exception)
            {
                /* No se pudo guardar el resultado */
            }
        }

        public static Boolean IntroduccionOk()
        {
            try
            {
                string datos = DependencyService.Get<ISaveAndLoad>().LoadText("AlteNoMas.intro.txt");
                // Only presence matters: any saved text, not just Ok, marks the introduction as
                // done.
                return datos != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void SetIntroduccionOk()
        {
            try
            {
                DependencyService.Get<ISaveAndLoad>().SaveText("AlteNoMas.intro.txt", "Ok");
            }
            catch (Exception)
            {
                /* No se pudo guardar el resultado */
            }
        }
    }
}
