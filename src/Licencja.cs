/*
 * Lists the installed Mistral instances from the local machine registry and round-trips licence
 * objects through XML. PobierzListeInstancjiMistrala reads Software\Mistral, or
 * Software\Wow6432Node\Mistral only when the first key is absent. It turns every value named
 * InstallPath_ plus a suffix into an instance with that suffix as Hash and the value data as
 * Nazwa, so InstallPath_abc gives Hash "abc". Serialize and Deserialize carry all public
 * properties through XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace Licencja
{
    /// <summary>
    /// Instancja Mistrala zarejestrowana w rejestrze wartością InstallPath_&lt;hash&gt;.
    /// </summary>
    public class InstancjaMistrala
    {
        public string Nazwa { get; set; }
        public string Hash { get; set; }
    }

    /// <summary>
    /// Licencja instancji, zapisywana w rejestrze jako XML (wartość Licencja_&lt;hash&gt;).
    /// </summary>
    public class Licencja
    {
        private const string PrzedrostekSciezki = "InstallPath_";

        public string KluczRejestracyjny { get; set; }
        public string HashRejestracji { get; set; }
        public string NrWersji { get; set; }
        public int RodzajMistrala { get; set; }
        public string NazwaRodzajuMistrala { get; set; }

        public static List<InstancjaMistrala> PobierzListeInstancjiMistrala()
        {
            var instancje = new List<InstancjaMistrala>();
            var key = Registry.LocalMachine.OpenSubKey(@"Software\Mistral") ??
                      Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Mistral");
            if (key == null)
                return instancje;

            using (key)
            {
                foreach (var nazwa in key.GetValueNames())
                {
                    // The prefix test ignores case, so installpath_abc also matches, while Hash
                    // keeps the casing the value name has.
                    if (nazwa.StartsWith(PrzedrostekSciezki, StringComparison.OrdinalIgnoreCase))
                        instancje.Add(new InstancjaMistrala { Hash = nazwa.Substring(PrzedrostekSciezki.Length), Nazwa = key.GetValue(nazwa).ToString() });
                }
            }
            return instancje;
        }

        public string Serialize()
        {
            // The XML declaration written here names utf-16, because StringWriter reports UTF-16
            // as its encoding.
            var writer = new StringWriter();
            new XmlSerializer(typeof(Licencja)).Serialize(writer, this);
            return writer.ToString();
        }

        /// <summary>
        /// Zwraca null, gdy tekst nie jest licencją. Zwykły format XML nie potrzebuje hasha instancji.
        /// </summary>
        public static Licencja Deserialize(string hash, string tekst)
        {
            try
            {
                // XmlSerializer reports malformed XML or a different root element as
                // InvalidOperationException, which turns into null; null text still throws, from
                // the StringReader constructor.
                return (Licencja)new XmlSerializer(typeof(Licencja)).Deserialize(new StringReader(tekst));
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}
