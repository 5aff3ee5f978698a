// Zastępca (stand-in) serwera aktualizacji producenta: usługa SOAP 1.1 (document/literal,
// http://tempuri.org/) z pięcioma wywołaniami klienta z src/MistralUpdateWebService.cs.
// Udostępnia jedną aktualizację z katalogu: jej pliki leżą tam pod ścieżkami względem katalogu
// instalacji, a manifest.txt podaje w pierwszym wierszu wersję, w kolejnych "ścieżka;wykonaj;usuń"
// (1 lub 0, domyślnie 0). Nie przyznaje licencji i nie sprawdza klucza.
// Użycie: mono UpdateService.exe KATALOG_AKTUALIZACJI [PORT]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace UpdateService
{
    class Plik
    {
        public string Sciezka, Katalog, Nazwa, Hash;
        public bool Wykonaj, Usun;
        public byte[] Zawartosc;
    }

    static class Program
    {
        const int RozmiarCzesci = 16 * 1024;
        const int rsOK = 0, rsBlad = 1, rsInformacjaODostepnosciAktualizacji = 2;

        static string _katalog, _wersja;
        static List<Plik> _pliki;

        static void Main(string[] args)
        {
            _katalog = Path.GetFullPath(args[0]);
            var port = args.Length > 1 ? args[1] : "8731";
            var manifest = File.ReadAllLines(Path.Combine(_katalog, "manifest.txt")).Where(l => l.Trim() != "").ToArray();
            _wersja = manifest[0].Trim();
            _pliki = manifest.Skip(1).Select(WczytajPlik).ToList();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Console.WriteLine("Serwer aktualizacji {0} na porcie {1}", _wersja, port);
            while (true)
            {
                var ctx = listener.GetContext();
                string odpowiedz;
                try
                {
                    var xml = new XmlDocument();
                    xml.Load(ctx.Request.InputStream);
                    var wywolanie = (XmlElement)xml.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
                    odpowiedz = Obsluz(wywolanie);
                    ctx.Response.ContentType = "text/xml; charset=utf-8";
                }
                catch (Exception ex)
                {
                    ctx.Response.StatusCode = 500;
                    odpowiedz = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement.Escape(ex.Message) + "</faultstring></soap:Fault>";
                }
                var bajty = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + odpowiedz + "</soap:Body></soap:Envelope>");
                ctx.Response.OutputStream.Write(bajty, 0, bajty.Length);
                ctx.Response.Close();
            }
        }

        static Plik WczytajPlik(string wiersz)
        {
            var pola = wiersz.Split(';');
            var sciezka = pola[0].Trim();
            var i = sciezka.LastIndexOfAny(new[] { '\\', '/' }) + 1;
            var zawartosc = File.ReadAllBytes(_katalog + "/" + sciezka.Replace('\\', '/'));
            return new Plik
            {
                Sciezka = sciezka,
                Katalog = sciezka.Substring(0, i),
                Nazwa = sciezka.Substring(i),
                Wykonaj = pola.Length > 1 && pola[1].Trim() == "1",
                Usun = pola.Length > 2 && pola[2].Trim() == "1",
                Zawartosc = zawartosc,
                Hash = BitConverter.ToString(MD5.Create().ComputeHash(zawartosc)).Replace("-", "")
            };
        }

        static string Pole(XmlElement e, string nazwa)
        {
            var w = e.GetElementsByTagName(nazwa, "http://tempuri.org/");
            return w.Count > 0 ? w[0].InnerText : "";
        }

        static string Obsluz(XmlElement wywolanie)
        {
            var nazwa = wywolanie.LocalName;
            string wynik;
            switch (nazwa)
            {
                case "CzyDostepnaAktualizacja":
                    wynik = Odpowiedz(rsInformacjaODostepnosciAktualizacji, Pole(wywolanie, "nrWersji") == _wersja ? "nie" : "tak (" + _wersja + ")", null);
                    break;
                case "PobierzListePlikow":
                    wynik = string.Concat(_pliki.Select(p => "<FileInfo><localFilePath>" + SecurityElement.Escape(p.Katalog) + "</localFilePath><localFileName>" + SecurityElement.Escape(p.Nazwa) + "</localFileName><fileHash>" + p.Hash + "</fileHash><executeAfterDownload>" + (p.Wykonaj ? "true" : "false") + "</executeAfterDownload><deleteAfterExecute>" + (p.Usun ? "true" : "false") + "</deleteAfterExecute></FileInfo>"));
                    break;
                case "PobierzRozmiarAktualizacji":
                    wynik = Odpowiedz(rsOK, _pliki.Sum(p => (long)p.Zawartosc.Length).ToString(), null);
                    break;
                case "PobierzCzescPliku":
                    var plik = _pliki.FirstOrDefault(p => p.Hash == Pole(wywolanie, "fileHash"));
                    if (plik == null)
                    {
                        wynik = Odpowiedz(rsBlad, "Nieznany plik " + Pole(wywolanie, "fileHash"), null);
                        break;
                    }
                    var poczatek = (long)int.Parse(Pole(wywolanie, "partNumber")) * RozmiarCzesci;
                    var czesc = poczatek < plik.Zawartosc.Length ? plik.Zawartosc.Skip((int)poczatek).Take(RozmiarCzesci).ToArray() : null;
                    wynik = Odpowiedz(rsOK, "", czesc);
                    break;
                case "RejestrujZakonczenieAktualizacji":
                    var wpis = Pole(wywolanie, "kluczMistrala") + " " + Pole(wywolanie, "nrWersji");
                    Console.WriteLine("Zakończono aktualizację: " + wpis);
                    File.AppendAllText(Path.Combine(_katalog, "zakonczone.txt"), wpis + Environment.NewLine);
                    wynik = Odpowiedz(rsOK, "", null);
                    break;
                default:
                    throw new Exception("Nieznane wywołanie " + nazwa);
            }
            return "<" + nazwa + "Response xmlns=\"http://tempuri.org/\"><" + nazwa + "Result>" + wynik + "</" + nazwa + "Result></" + nazwa + "Response>";
        }

        static string Odpowiedz(int typ, string komentarz, byte[] zawartosc)
        {
            return "<type>" + typ + "</type><comment>" + SecurityElement.Escape(komentarz) + "</comment>" +
                   (zawartosc == null ? "" : "<fileContent>" + Convert.ToBase64String(zawartosc) + "</fileContent>");
        }
    }
}
