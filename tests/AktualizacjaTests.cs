using System.IO;
using System.Windows.Forms;
using Xunit;
using static MistralAktualizator.Tests.Srodowisko;

namespace MistralAktualizator.Tests
{
    public class AktualizacjaTests
    {
        [Fact]
        public void Aktualizacja_InstalujePlikiIZapisujeWersje()
        {
            var katalog = NowyKatalog();
            File.WriteAllText(katalog + "/stary.txt", "stara treść");
            File.WriteAllText(katalog + "/zostaje.txt", "bez zmian");
            // Random bytes with fixed seed 1 keep the content repeatable. With the update server's
            // 16384-byte parts, 40000 bytes need three part requests (16384, 16384 and 7232), so
            // the file must be reassembled.
            var duzy = new byte[40000];
            new System.Random(1).NextBytes(duzy);
            // The backslash path must become the nested folders bin/pl, which do not exist
            // beforehand.
            using (var serwer = new SerwerAktualizacji("5.0.0.2").Plik("stary.txt", "nowa treść").Plik(@"bin\pl\duzy.dll", duzy).Uruchom())
            using (var okno = Aktualizuj(katalog))
            {
                Assert.Empty(Bledy);
                Assert.Equal("Zakończono", Opis(okno));
                Assert.Equal("Zamknij", Kontrolka<Button>(okno, "bAnuluj").Text);
                Assert.Equal("Wersja 5.0.0.2", Kontrolka<Label>(okno, "lVersion").Text);
                Assert.Equal("nowa treść", File.ReadAllText(katalog + "/stary.txt"));
                Assert.Equal("bez zmian", File.ReadAllText(katalog + "/zostaje.txt"));
                Assert.Equal(duzy, File.ReadAllBytes(katalog + "/bin/pl/duzy.dll"));
                // IIS must be stopped before and started after the installation, in this order.
                Assert.Equal(new[] { "/STOP", "/START" }, File.ReadAllLines(IisresetLog));
                Assert.Equal("5.0.0.2", Rejestr("Version_abc"));
                // The licence stored in the registry is rewritten with the new version too, and is
                // read back through Deserialize.
                Assert.Equal("5.0.0.2", Licencja.Licencja.Deserialize("abc", Rejestr("Licencja_abc")).NrWersji);
                // Completion is registered exactly once, as the licence key, a space and the new
                // version.
                Assert.Equal(new[] { "KLUCZ-abc 5.0.0.2" }, File.ReadAllLines(serwer.Katalog + "/zakonczone.txt"));
            }
        }

        [Fact]
        public void BrakAktualizacji_NicNieZmienia()
        {
            var katalog = NowyKatalog();
            File.WriteAllText(katalog + "/stary.txt", "stara treść");
            using (new SerwerAktualizacji("5.0.0.1").Plik("stary.txt", "nowa treść").Uruchom())
            using (var okno = Aktualizuj(katalog))
            {
                Assert.Empty(Bledy);
                Assert.Equal("Brak dostępnych aktualizacji.", Opis(okno));
                Assert.Equal("stara treść", File.ReadAllText(katalog + "/stary.txt"));
                // With no update, IIS is never touched, so the log file is not even created.
                Assert.False(File.Exists(IisresetLog));
                Assert.Equal("5.0.0.1", Rejestr("Version_abc"));
            }
        }

        [Fact]
        public void PlikPozaKatalogiem_OdrzuconyPrzedPobraniem()
        {
            var katalog = NowyKatalog();
            File.WriteAllText(katalog + "/stary.txt", "stara treść");
            // The path "/../poza.txt" splits into the folder "/../" and the name poza.txt, which
            // climbs out of the installation folder. The whole update is rejected before any
            // download, so stary.txt, listed first, keeps its old content.
            using (new SerwerAktualizacji("5.0.0.2").Plik("stary.txt", "nowa treść").Plik("/../poza.txt", "poza").Uruchom())
            using (Aktualizuj(katalog))
            {
                Assert.Equal(new[] { "Plik 'poza.txt' wskazuje lokalizację poza katalogiem aplikacji." }, Bledy);
                Assert.Equal("stara treść", File.ReadAllText(katalog + "/stary.txt"));
                Assert.False(File.Exists(IisresetLog));
                Assert.Equal("5.0.0.1", Rejestr("Version_abc"));
            }
        }

        [Fact]
        public void BladPoKopiiZapasowej_PrzywracaKatalog()
        {
            var katalog = NowyKatalog();
            File.WriteAllText(katalog + "/stary.txt", "stara treść");
            // The third argument marks the script to run after download. Its invalid C# fails only
            // after files were replaced and IIS restarted, so the old stary.txt proves the backup
            // was put back.
            using (new SerwerAktualizacji("5.0.0.2").Plik("stary.txt", "nowa treść").Plik("skrypt.c#s", "to nie jest C#", true).Uruchom())
            using (var okno = Aktualizuj(katalog))
            {
                Assert.Equal(new[] { "Nie udało się wykonanie skryptu C#." }, Bledy);
                Assert.Equal("Aktualizacja zakończyła się niepowodzeniem.", Opis(okno));
                Assert.Equal(new[] { "/STOP", "/START" }, File.ReadAllLines(IisresetLog));
                Assert.Equal("stara treść", File.ReadAllText(katalog + "/stary.txt"));
                Assert.Equal("5.0.0.1", Rejestr("Version_abc"));
            }
        }
    }
}
