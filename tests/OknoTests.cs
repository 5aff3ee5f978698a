/*
 * UI tests that drive the main updater window and the Error dialog through controls looked up by
 * name with the shared helpers. Each window test first seeds the registry with Zarejestruj and
 * then opens the window with Otworz. Error dialogs raised while messages are pumped are closed by
 * the shared timer, and their texts collect in Bledy. The assertions then read what the window
 * showed and which errors were gathered.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static MistralAktualizator.Tests.Srodowisko;

namespace MistralAktualizator.Tests
{
    public class OknoTests
    {
        [Fact]
        public void Start_ListujeInstancjeIWybieraPierwsza()
        {
            // Two licensed instances are registered, so both should be listed and the first,
            // "aaa", preselected.
            Zarejestruj(Tuple.Create("aaa", "/srv/pierwsza", "5.0.0.1"), Tuple.Create("bbb", "/srv/druga", "5.0.0.2"));
            using (var okno = Otworz())
            {
                var cb = Kontrolka<ComboBox>(okno, "cbInstancja");
                Assert.Equal("Mistral - aktualizator", okno.Text);
                Assert.Equal(2, cb.Items.Count);
                Assert.Equal(0, cb.SelectedIndex);
                Assert.Equal("aaa", okno.HashWybranejInstancji);
            }
        }

        [Fact]
        public void Licencja_ZmianaInstancjiCzytaJaPonownie()
        {
            // Instance "bbb" gets a null version, so it has an install path but no license or
            // version in the registry.
            Zarejestruj(Tuple.Create("aaa", "/srv/pierwsza", "5.0.0.1"), Tuple.Create("bbb", "/srv/druga", (string)null));
            using (var okno = Otworz())
            {
                var cb = Kontrolka<ComboBox>(okno, "cbInstancja");
                // The index of the unlicensed instance is looked up rather than assumed, because
                // the combo box order is not fixed by the test.
                var bez = cb.Items.IndexOf(cb.Items.Cast<Licencja.InstancjaMistrala>().Single(i => i.Hash == "bbb"));
                // With two items, 1 - bez picks the other one; for example, bez = 1 gives index 0,
                // the licensed "aaa".
                cb.SelectedIndex = 1 - bez;
                Assert.Equal("Mistral aaa", Kontrolka<Label>(okno, "lNazwaLicencji").Text);
                Assert.Equal("Wersja 5.0.0.1", Kontrolka<Label>(okno, "lVersion").Text);
                Assert.True(Kontrolka<Button>(okno, "bPowtorz").Enabled);

                // Earlier messages are discarded, so only the error caused by switching to the
                // unlicensed instance is compared.
                Bledy.Clear();
                cb.SelectedIndex = bez;
                Assert.Equal(new[] { "Nie udało się odnaleźć pliku z licencją - program niezarejestrowany" }, Bledy);
                Assert.False(Kontrolka<Button>(okno, "bPowtorz").Enabled);
                Assert.Equal("", Kontrolka<Label>(okno, "lVersion").Text);
            }
        }

        [Fact]
        public void Licencja_NieparsowalnaDajeBlad()
        {
            Zarejestruj(Tuple.Create("aaa", "/srv/pierwsza", (string)null));
            // After Zarejestruj wrote no license for this instance, an unparseable text is stored
            // as its license. The subkey is opened writable so the value can be set.
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Mistral", true))
                key.SetValue("Licencja_aaa", "to nie jest licencja");
            using (var okno = Otworz())
            {
                // Assert.All passes on an empty list, so the NotEmpty check below is what proves
                // that an error was actually reported.
                Assert.All(Bledy, b => Assert.Equal("Nie udało się sparsować pliku z licencją", b));
                Assert.NotEmpty(Bledy);
                Assert.False(Kontrolka<Button>(okno, "bPowtorz").Enabled);
            }
        }

        [Fact]
        public void Error_PokazujeUkrywaIKopiujeSzczegoly()
        {
            var ex = new Exception("zewnętrzny", new InvalidOperationException("wewnętrzny"));
            using (var okno = new Error("Coś poszło źle", ex))
            {
                // Show is needed because a child control reports Visible as true only while its
                // form is shown.
                okno.Show();
                var szczegoly = Kontrolka<TextBox>(okno, "tbTrescBledu");
                var pokaz = Kontrolka<LinkLabel>(okno, "lPokazUkryj");
                Assert.Equal("Coś poszło źle", Kontrolka<Label>(okno, "lTrescBledu").Text);
                Assert.Contains("--- Exception:\r\n\r\nzewnętrzny", szczegoly.Text);
                Assert.True(szczegoly.Text.IndexOf("zewnętrzny") < szczegoly.Text.IndexOf("wewnętrzny"));

                var wysokosc = okno.Height;
                // The protected OnClick is invoked by reflection to raise the link's Click as a
                // user click would; this first click expands the details.
                pokaz.GetType().GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(pokaz, new object[] { EventArgs.Empty });
                Assert.True(Kontrolka<Button>(okno, "bKopiuj").Visible);
                // The expanded dialog is expected to be exactly 500 pixels high.
                Assert.Equal(500, okno.Height);
                Assert.Equal("Ukryj szczegóły błędu", pokaz.Text);

                Kontrolka<Button>(okno, "bKopiuj").PerformClick();
                Assert.Equal(szczegoly.Text, Clipboard.GetText());

                // A second click on the same link collapses the details again and restores the
                // link text.
                pokaz.GetType().GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(pokaz, new object[] { EventArgs.Empty });
                Assert.False(Kontrolka<Button>(okno, "bKopiuj").Visible);
                Assert.Equal("Pokaż szczegóły błędu", pokaz.Text);

                Kontrolka<Button>(okno, "bZamknij").PerformClick();
                Assert.False(okno.Visible);
            }
        }
    }
}
