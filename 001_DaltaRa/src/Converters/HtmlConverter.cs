using System;
using System.Collections.Generic;
using System.Linq;
using DaltaRa.Models;
using HtmlAgilityPack;
using Xamarin.Forms;

namespace DaltaRa.Converters
{
    /// <summary>
    /// Turns an HTML tree into runs of word labels for HtmlLabel: each block element (paragraph,
    /// heading, list item, line break, block quote) starts a new run; bold, italic and links
    /// carry over to the words inside them, and a link's words open its href when tapped.
    /// </summary>
    public static class HtmlConverter
    {
        private static readonly string[] Bloques = { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "li", "ul", "ol", "blockquote", "br", "tr" };
        private static readonly string[] Omitidos = { "#comment", "script", "style", "head" };

        public static List<FlexContent> ToLabels(HtmlNode node, Color color)
        {
            var runs = new List<FlexContent> { Run(false) };
            Agregar(node, color, FontAttributes.None, null, false, runs);
            return runs.Where(r => r.Words.Count > 0).ToList();
        }

        private static FlexContent Run(bool enCita)
        {
            return new FlexContent { inBlockQuote = enCita, Direction = FlexDirection.Row };
        }

        private static void Agregar(HtmlNode node, Color color, FontAttributes atributos, string href, bool enCita, List<FlexContent> runs)
        {
            if (node.NodeType == HtmlNodeType.Text)
            {
                foreach (var palabra in HtmlEntity.DeEntitize(node.InnerText).Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var label = new Label { Text = palabra + " ", TextColor = href == null ? color : Color.Blue, FontAttributes = atributos };
                    if (href != null)
                        label.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Device.OpenUri(new Uri(href))) });
                    runs.Last().Words.Add(label);
                }
                return;
            }

            string nombre = node.Name.ToLowerInvariant();
            if (Omitidos.Contains(nombre))
                return;

            bool bloque = Bloques.Contains(nombre);
            bool cita = enCita || nombre == "blockquote";
            if (nombre == "b" || nombre == "strong" || (nombre.Length == 2 && nombre[0] == 'h' && char.IsDigit(nombre[1])))
                atributos |= FontAttributes.Bold;
            if (nombre == "i" || nombre == "em")
                atributos |= FontAttributes.Italic;
            if (nombre == "a")
                href = node.GetAttributeValue("href", null);

            if (bloque)
                runs.Add(Run(cita));
            foreach (var hijo in node.ChildNodes)
                Agregar(hijo, color, atributos, href, cita, runs);
            if (bloque)
                runs.Add(Run(enCita));
        }
    }
}
