/*
 * Date and number helpers for form rules. Callers reach them by name through getValue, which
 * computes a date, or getValidation, which returns pass or fail. Both parse their string
 * arguments, dates with SolicitudesStaticValues.DATE_FORMAT in the invariant culture and numbers
 * with double.Parse in the current culture, and both swallow any failure. The business-day helpers
 * skip weekends and the holidays from FileManager.getListFeriados, which are held as FechaFeriado
 * records.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DaltaRa.Manager;
using DaltaRa.StaticValues;

namespace DaltaRa.Controls
{
    public static class FormularioFunctions
    {
        public static DateTime AddBusinessDays(DateTime date, double daysToAdd)
        {
            // The start date counts as day one, so 1 or less returns it unchanged, and the start
            // date itself is never checked for being a business day.
            if(daysToAdd <= 1)
            {
                return date;
            }

            var feriados = FileManager.getListFeriados();

            daysToAdd = daysToAdd - 1;

            // With no holidays, Friday plus 3 leaves 2 to count. Saturday and Sunday are skipped,
            // Monday brings it to 1 and Tuesday to 0, so Tuesday is returned. A fraction rounds
            // up: Friday plus 2.5 also ends on Tuesday, because the count goes from 0.5 to -0.5.
            while (daysToAdd > 0)
            {
                date = date.AddDays(1);

                if (date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday
                    && !feriados.Exists(f => f.fecha == date.Date))
                {
                    daysToAdd--;
                }
            }

            return date;
        }

        public static object getValue(string function, List<string> values)
        {
            try{
                // A name that matches neither function returns null, and so does any parse failure
                // or missing value.
                if (function.Equals("AddBusinessDays"))
                {
                    return AddBusinessDays(DateTime.ParseExact(values[0], SolicitudesStaticValues.DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture), double.Parse(values[1]));
                }
                else if (function.Equals("AddAllDays"))
                {
                    // Calendar days are counted inclusively, so a start date plus 5 lands 4 days
                    // later.
                    return DateTime.ParseExact(values[0], SolicitudesStaticValues.DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture).AddDays(double.Parse(values[1])-1);
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        //Función para comparar la diferencia entre dos fechas 
        public static bool getDayDifference(DateTime date1, DateTime date2, int dayDifference)
        {
            // True only when date1 is strictly later and at least dayDifference days away.
            // TotalDays keeps fractions, so a gap of 2.9 days fails a 3-day rule.
            return (date1 - date2).TotalDays >= dayDifference && date1 > date2;
        }

        public static bool SoloDemical05(double value)
        {
            // Negative numbers work too: -1.5 floors to -2, which leaves 0.5, so it passes. By
            // contrast, 2.25 leaves 0.25 and fails.
            var fractPart = value - Math.Floor(value);
            return fractPart == 0 || fractPart == 0.5;
        }

        public static bool SoloDiaHabil(DateTime date)
        {
            var feriados = FileManager.getListFeriados();

            // Unlike AddBusinessDays, this compares the full DateTime, so a holiday matches only
            // when date has the same time of day as its fecha.
            return date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday && !feriados.Exists(d =>d.fecha == date);
        }

        public static bool getValidation(string function, List<string> values)
        {
            try{
                if (function.Equals("DayDifference"))
                {
                    return getDayDifference(DateTime.ParseExact(values[0], SolicitudesStaticValues.DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture), DateTime.ParseExact(values[1], SolicitudesStaticValues.DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture), int.Parse(values[2]));
                }
                else if (function.Equals("MayorIgual"))
                {
                    return double.Parse(values[0]) >= double.Parse(values[1]);
                }
                else if (function.Equals("MenorAMayorA"))
                {
                    // Inclusive range check: values[1] <= values[0] <= values[2].
                    return double.Parse(values[0]) >= double.Parse(values[1]) && double.Parse(values[0]) <= double.Parse(values[2]) ;
                }
                else if (function.Equals("SoloDemical05"))
                {
                    return SoloDemical05(double.Parse(values[0]));
                }
                else if (function.Equals("SoloDiaHabil"))
                {
                    return SoloDiaHabil(DateTime.ParseExact(values[0], SolicitudesStaticValues.DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture));
                }

                // An unknown validation name passes. Any exception fails, including one from a
                // null function name or from too few values.
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    public class FechaFeriado
    {
        public string nombre { get; set; }
        public string comentarios { get; set; }
        public DateTime fecha { get; set; }
        public string irrenunciable { get; set; }
        public string tipo { get; set; }
    }
}
