/*
 * Shared static test environment. The static constructor points the Mono registry at a temporary
 * directory, puts stubs/bin first on PATH and sets IISRESET_LOG. It also starts a 50 ms timer that
 * records the message of every open Error form into Bledy and closes it, so dialogs cannot block a
 * test. Helpers reset and seed the registry, open the main window while pumping messages, and
 * click the update button. SerwerAktualizacji writes an update directory and manifest and serves
 * them through the UpdateService process. All of this is process-wide state, which is why test
 * parallelization is disabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MistralAktualizator.Tests
{
    /// <summary>
    /// Wspólne środowisko testów: własny rejestr (MONO_REGISTRY_PATH), zastępcy z stubs/ na PATH,
    /// komunikaty okien Error zbierane i zamykane przez zegar.
    /// </summary>
    static class Srodowisko
    {
        /// <summary>
        /// The repository root is taken as four directories above the test output directory.
        /// </summary>
        public static readonly string Korzen = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        /// <summary>
        /// Each test run gets its own random directory under the system temp path.
        /// </summary>
        public static readonly string Tymczasowy = NowyKatalog(Path.GetTempPath());
        public static readonly string IisresetLog = Path.Combine(Tymczasowy, "iisreset.log");
        public static readonly List<string> Bledy = new List<string>();
        /// <summary>
        /// A Windows Forms timer ticks only while messages are pumped, for example during
        /// Application.DoEvents.
        /// </summary>
        private static readonly Timer Zegar = new Timer { Interval = 50 };

        static Srodowisko()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Tymczasowy, "rejestr"));
            Environment.SetEnvironmentVariable("PATH", Korzen + "/stubs/bin:" + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("IISRESET_LOG", IisresetLog);
            Zegar.Tick += (s, e) =>
            {
                // The open forms are copied with ToList, because Close removes forms from
                // OpenForms during the loop.
                foreach (var okno in Application.OpenForms.OfType<Error>().ToList())
                {
                    Bledy.Add(Kontrolka<Label>(okno, "lTrescBledu").Text);
                    okno.Close();
                }
            };
            Zegar.Start();
        }

        /// <summary>
        /// A null argument creates the directory under Tymczasowy, and a random name keeps
        /// directories from colliding.
        /// </summary>
        public static string NowyKatalog(string gdzie = null)
        {
            var katalog = Path.Combine(gdzie ?? Tymczasowy, Path.GetRandomFileName());
            Directory.CreateDirectory(katalog);
            return katalog;
        }

        public static T Kontrolka<T>(Form okno, string nazwa) where T : Control
        {
            // The search is recursive. A missing name throws at [0], and a control of another type
            // throws at the cast.
            return (T)okno.Controls.Find(nazwa, true)[0];
        }

        /// <summary>
        /// Zaczyna test od pustego rejestru; zapisuje instancje podane jako (hash, katalog, wersja
        /// licencji albo null dla instancji bez licencji).
        /// </summary>
        public static void Zarejestruj(params Tuple<string, string, string>[] instancje)
        {
            // Bledy and the iisreset log are shared across tests, so they are cleared together
            // with the registry.
            Bledy.Clear();
            File.Delete(IisresetLog);
            // Passing false means a missing key is not an error, which covers the first test of a
            // run.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Mistral", false);
            using (var key = Registry.LocalMachine.CreateSubKey(@"Software\Mistral"))
            {
                foreach (var i in instancje)
                {
                    key.SetValue("InstallPath_" + i.Item1, i.Item2);
                    if (i.Item3 == null)
                        continue;
                    // Every license field derives from the hash; for example, hash "aaa" gives the
                    // name "Mistral aaa" that OknoTests expects on lNazwaLicencji.
                    var licencja = new Licencja.Licencja { KluczRejestracyjny = "KLUCZ-" + i.Item1, HashRejestracji = "HR-" + i.Item1, NrWersji = "1.0.0.0", RodzajMistrala = 2, NazwaRodzajuMistrala = "Mistral " + i.Item1 };
                    key.SetValue("Licencja_" + i.Item1, licencja.Serialize());
                    key.SetValue("Version_" + i.Item1, i.Item3);
                }
            }
        }

        public static string Rejestr(string nazwa)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"Software\Mistral"))
                return key.GetValue(nazwa) as string;
        }

        public static MistralAktualizator Otworz()
        {
            var okno = new MistralAktualizator();
            okno.Show();
            // Twenty DoEvents passes let queued messages run, including ticks of the
            // Error-collecting timer, before the caller asserts.
            for (var i = 0; i < 20; i++)
                Application.DoEvents();
            return okno;
        }

        public static string Opis(MistralAktualizator okno)
        {
            return Kontrolka<Label>(okno, "lOpisOperacji").Text;
        }

        /// <summary>
        /// Jedna instancja "abc" z licencją, w wersji 5.0.0.1, zainstalowana w podanym katalogu; okno
        /// otwarte i Aktualizuj kliknięte.
        /// </summary>
        public static MistralAktualizator Aktualizuj(string katalog, Action<MistralAktualizator> przedKliknieciem = null)
        {
            Zarejestruj(Tuple.Create("abc", katalog, "5.0.0.1"));
            var okno = Otworz();
            // The hook runs after the window has opened and before the click, so a test can adjust
            // the window first.
            przedKliknieciem?.Invoke(okno);
            Kontrolka<Button>(okno, "bPowtorz").PerformClick();
            return okno;
        }
    }

    /// <summary>
    /// Aktualizacja zapisana w katalogu testu i podawana przez zastępcę serwera aktualizacji
    /// (stubs/UpdateService) na porcie z app.config.
    /// </summary>
    sealed class SerwerAktualizacji : IDisposable
    {
        public readonly string Katalog = Srodowisko.NowyKatalog();
        private readonly StringBuilder _manifest;
        private Process _proces;

        public SerwerAktualizacji(string wersja)
        {
            // The manifest starts with the version line and then gets one "path;execute;delete"
            // line per file; for example, Plik("skrypt.sql", s, true) adds "skrypt.sql;1;0".
            _manifest = new StringBuilder(wersja + "\n");
        }

        public SerwerAktualizacji Plik(string sciezka, string zawartosc, bool wykonaj = false, bool usun = false)
        {
            return Plik(sciezka, Encoding.UTF8.GetBytes(zawartosc), wykonaj, usun);
        }

        public SerwerAktualizacji Plik(string sciezka, byte[] zawartosc, bool wykonaj = false, bool usun = false)
        {
            // Backslashes become slashes only for the file on disk; the manifest keeps the path as
            // it was given.
            var plik = Katalog + "/" + sciezka.Replace('\\', '/');
            Directory.CreateDirectory(Path.GetDirectoryName(plik));
            File.WriteAllBytes(plik, zawartosc);
            _manifest.AppendFormat("{0};{1};{2}\n", sciezka, wykonaj ? 1 : 0, usun ? 1 : 0);
            return this;
        }

        public SerwerAktualizacji Uruchom()
        {
            // The manifest is written only here, so every Plik call must come before Uruchom.
            File.WriteAllText(Path.Combine(Katalog, "manifest.txt"), _manifest.ToString());
            _proces = Process.Start(new ProcessStartInfo("mono", "\"" + Srodowisko.Korzen + "/stubs/UpdateService/bin/Debug/net48/UpdateService.exe\" \"" + Katalog + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // This blocks until UpdateService writes its first output line.
            _proces.StandardOutput.ReadLine();
            return this;
        }

        public void Dispose()
        {
            // Dispose expects Uruchom to have run, since only Uruchom starts the process.
            _proces.Kill();
            _proces.WaitForExit();
        }
    }
}
