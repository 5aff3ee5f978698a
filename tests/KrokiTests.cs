/*
 * Each test serves files through an update server, runs the update on a fresh folder and checks
 * what the step left behind. A zip is unpacked beside itself and removed, a C# script has its Run
 * method called, and an executable runs with the installation folder as its working directory. A
 * non-zero exit code rolls the update back and is logged. One test cancels from inside a
 * label-change handler. Two helpers prepare a folder usable as a working directory and compile
 * tiny programs with a chosen exit code.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using static MistralAktualizator.Tests.Srodowisko;

namespace MistralAktualizator.Tests
{
    /// <summary>
    /// Kroki aktualizacji po zainstalowaniu plików oznaczonych executeAfterDownload, anulowanie i log.
    /// </summary>
    public class KrokiTests
    {
        [Fact]
        public void Zip_RozpakowanyIUsuniety()
        {
            // ToArray still works after disposing the zip stream closes the MemoryStream, and that
            // disposal is what finishes the archive.
            var zip = new MemoryStream();
            using (var z = new ZipOutputStream(zip))
            {
                z.PutNextEntry(new ZipEntry("obrazki/logo.txt"));
                var tresc = Encoding.UTF8.GetBytes("z archiwum");
                z.Write(tresc, 0, tresc.Length);
            }
            var katalog = NowyKatalog();
            // The two true flags mean run after download and delete afterwards. Entries land
            // relative to the zip's own folder, so obrazki/logo.txt ends up under dane.
            using (new SerwerAktualizacji("5.0.0.2").Plik(@"dane\paczka.zip", zip.ToArray(), true, true).Uruchom())
            using (var okno = Aktualizuj(katalog))
            {
                Assert.Empty(Bledy);
                Assert.Equal("z archiwum", File.ReadAllText(katalog + "/dane/obrazki/logo.txt"));
                Assert.False(File.Exists(katalog + "/dane/paczka.zip"));
                Assert.Equal("Zakończono", Opis(okno));
            }
        }

        [Fact]
        public void SkryptCSharp_WywolujeRun()
        {
            var katalog = NowyKatalog();
            // The script must define class Aktualizator.Aktualizator with a static Run. It writes
            // an absolute path so the check does not depend on the working directory.
            var kod = "namespace Aktualizator { public class Aktualizator { public static void Run() { System.IO.File.WriteAllText(@\"" + katalog + "/ze_skryptu.txt\", \"Run\"); } } }";
            using (new SerwerAktualizacji("5.0.0.2").Plik("skrypt.c#s", kod, true).Uruchom())
            using (var okno = Aktualizuj(katalog))
            {
                Assert.Empty(Bledy);
                Assert.Equal("Run", File.ReadAllText(katalog + "/ze_skryptu.txt"));
                Assert.Equal("Zakończono", Opis(okno));
            }
        }

        [Fact]
        public void Program_UruchamianyZKataloguInstalacji()
        {
            var katalog = KatalogDlaProgramu();
            // The program writes wynik.txt relative to its working directory, so finding it in the
            // installation root, not in narzedzia, shows where it was started.
            using (new SerwerAktualizacji("5.0.0.2").Plik(@"narzedzia\prog.exe", Program(0), true).Uruchom())
            using (var okno = Aktualizuj(katalog))
            {
                Assert.Empty(Bledy);
                Assert.Equal("uruchomiony", File.ReadAllText(katalog + "/wynik.txt"));
                Assert.Equal("Zakończono", Opis(okno));
                Assert.Equal("5.0.0.2", Rejestr("Version_abc"));
            }
        }

        [Fact]
        public void ProgramZKodemBledu_CofaAktualizacjeIZapisujeLog()
        {
            var katalog = KatalogDlaProgramu();
            File.WriteAllText(katalog + "/stary.txt", "stara treść");
            var log = Path.Combine(Application.StartupPath, "MistralAktualizator.log");
            // The log keeps growing across runs, so only the text added after this starting length
            // is inspected.
            var poczatek = File.Exists(log) ? File.ReadAllText(log).Length : 0;
            using (new SerwerAktualizacji("5.0.0.2").Plik("stary.txt", "nowa treść").Plik("zly.exe", Program(1), true).Uruchom())
            using (Aktualizuj(katalog))
            {
                Assert.Equal(new[] { "Program 'zly.exe' zakończył się niepowodzeniem. Aktualizacja zostanie cofnięta" }, Bledy);
                Assert.Equal("stara treść", File.ReadAllText(katalog + "/stary.txt"));
                Assert.Equal("5.0.0.1", Rejestr("Version_abc"));

                var wpisy = File.ReadAllText(log).Substring(poczatek);
                Assert.Contains("Pobieranie pliku zly.exe", wpisy);
                // The entry begins after a line feed with a CZAS line; the message ends with a
                // carriage return and line feed before the WYJĄTEK line carrying exit code 1.
                Assert.Matches(@"\nCZAS: [0-9: -]+\nProgram 'zly\.exe' zakończył się niepowodzeniem\. Aktualizacja zostanie cofnięta\r\nWYJĄTEK: Kod błędu zwrócony przez program \(ExitCode\): 1", wpisy);
            }
        }

        [Fact]
        public void Anuluj_PodczasPobieraniaPrzerywa()
        {
            var katalog = NowyKatalog();
            File.WriteAllText(katalog + "/stary.txt", "stara treść");
            using (new SerwerAktualizacji("5.0.0.2").Plik("stary.txt", "nowa treść").Uruchom())
            using (var okno = Aktualizuj(katalog, o =>
                Kontrolka<Label>(o, "lOpisOperacji").TextChanged += (s, e) =>
                {
                    // The handler fires on every description change, and the click lands while the
                    // first file download is under way.
                    if (Opis(o).StartsWith("Pobieranie pliku"))
                        Kontrolka<Button>(o, "bAnuluj").PerformClick();
                }))
            {
                Assert.Empty(Bledy);
                Assert.Equal("Użytkownik anulował operację.", Opis(okno));
                // After cancelling, the window stays open to show the message; a second click on
                // the same button then hides it.
                Assert.True(okno.Visible);
                Assert.Equal("stara treść", File.ReadAllText(katalog + "/stary.txt"));
                Assert.False(File.Exists(IisresetLog));

                Kontrolka<Button>(okno, "bAnuluj").PerformClick();
                Assert.False(okno.Visible);
            }
        }

        /// <summary>
        /// Pod Mono program rusza z katalogu bieżącego, a WorkingDirectory z '\' na końcu
        /// potrzebuje dowiązania o tej nazwie (../shared/NOTES.md).
        /// </summary>
        private static string KatalogDlaProgramu()
        {
            var katalog = NowyKatalog();
            // Under the usual argument splitting, a backslash right before a quote is an escape,
            // so the doubled backslash yields one literal backslash at the end of the link name.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ln", "-s \"" + katalog + "\" \"" + katalog + "\\\\\"") { UseShellExecute = false }).WaitForExit();
            // The current directory is process-wide and stays changed after this test.
            Environment.CurrentDirectory = katalog;
            return katalog;
        }

        private static byte[] Program(int kod)
        {
            // Output goes to its own fresh folder; kod becomes the process exit code, and the
            // compiled bytes are what the server hands out.
            var parametry = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(NowyKatalog(), "prog.exe") };
            var wynik = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(parametry,
                "class P { static int Main() { System.IO.File.WriteAllText(\"wynik.txt\", \"uruchomiony\"); return " + kod + "; } }");
            Assert.False(wynik.Errors.HasErrors);
            return File.ReadAllBytes(parametry.OutputAssembly);
        }
    }
}
