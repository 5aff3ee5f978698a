// Zastępca (stand-in) SQL Servera: mówi tyle TDS 7.4, ile potrzebuje klient SqlClient z Mono
// (PRELOGIN bez szyfrowania, LOGIN7, wsad SQL, żądania menedżera transakcji), a każdy wsad wykonuje
// naprawdę na pliku bazy SQLite (Mono.Data.Sqlite), w transakcji SQLite odpowiadającej transakcji klienta.
// Przyjmuje każde logowanie. Układy komunikatów: specyfikacja MS-TDS.
// Użycie: mono SqlServer.exe PLIK_BAZY_SQLITE [PORT]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServer
{
    static class Program
    {
        const byte DONE_ERROR = 0x02, DONE_COUNT = 0x10;

        static string _baza;

        static void Main(string[] args)
        {
            _baza = args[0];
            var port = args.Length > 1 ? int.Parse(args[1]) : 1433;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server (zastępca) na porcie {0}, baza {1}", port, _baza);
            while (true)
            {
                var klient = listener.AcceptTcpClient();
                new Thread(() => Obsluz(klient)) { IsBackground = true }.Start();
            }
        }

        static void Obsluz(TcpClient klient)
        {
            SqliteTransaction transakcja = null;
            long numerTransakcji = 0;
            using (klient)
            using (var sqlite = new SqliteConnection("Data Source=" + _baza))
            {
                sqlite.Open();
                var strumien = klient.GetStream();
                try
                {
                    int typ;
                    byte[] dane;
                    while ((dane = Czytaj(strumien, out typ)) != null)
                    {
                        var odpowiedz = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                        switch (typ)
                        {
                            case 0x12:
                                PreLogin(odpowiedz, dane);
                                break;
                            case 0x10:
                                const string nazwa = "SQL Server (zastepca)";
                                odpowiedz.Write((byte)0xAD);
                                odpowiedz.Write((ushort)(1 + 4 + 1 + nazwa.Length * 2 + 4));
                                odpowiedz.Write((byte)1);
                                odpowiedz.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                                odpowiedz.Write((byte)nazwa.Length);
                                odpowiedz.Write(nazwa.ToCharArray());
                                odpowiedz.Write(new byte[] { 15, 0, 0x07, 0xD0 });
                                Done(odpowiedz, 0, 0);
                                break;
                            case 0x01:
                                var naglowki = BitConverter.ToInt32(dane, 0);
                                var tekst = Encoding.Unicode.GetString(dane, naglowki, dane.Length - naglowki);
                                try
                                {
                                    // Each batch runs through ExecuteNonQuery, so only a row count
                                    // comes back. A SELECT returns no columns or rows here,
                                    // whereas SQL Server sends COLMETADATA and ROW tokens for
                                    // result sets.
                                    using (var polecenie = new SqliteCommand(tekst, sqlite, transakcja))
                                        Done(odpowiedz, DONE_COUNT, Math.Max(polecenie.ExecuteNonQuery(), 0));
                                }
                                catch (SqliteException ex)
                                {
                                    Blad(odpowiedz, ex.Message);
                                    Done(odpowiedz, DONE_ERROR, 0);
                                }
                                break;
                            case 0x0E:
                                var zadanie = BitConverter.ToUInt16(dane, BitConverter.ToInt32(dane, 0));
                                var deskryptor = BitConverter.GetBytes(zadanie == 5 ? ++numerTransakcji : numerTransakcji);
                                odpowiedz.Write((byte)0xE3);
                                odpowiedz.Write((ushort)(1 + 1 + 8 + 1));
                                if (zadanie == 5)
                                {
                                    transakcja = sqlite.BeginTransaction();
                                    odpowiedz.Write((byte)8);
                                    odpowiedz.Write((byte)8);
                                    odpowiedz.Write(deskryptor);
                                    odpowiedz.Write((byte)0);
                                }
                                else
                                {
                                    // Any request other than begin (5) or commit (7) is handled
                                    // here as a rollback. SQL Server treats other transaction
                                    // manager requests, such as save points, differently.
                                    if (zadanie == 7)
                                        transakcja.Commit();
                                    else
                                        transakcja.Rollback();
                                    transakcja = null;
                                    odpowiedz.Write((byte)(zadanie == 7 ? 9 : 10));
                                    odpowiedz.Write((byte)0);
                                    odpowiedz.Write((byte)8);
                                    odpowiedz.Write(deskryptor);
                                }
                                Done(odpowiedz, 0, 0);
                                break;
                        }
                        // Message types not handled above, such as RPC requests or attention
                        // signals, leave the response empty, and Wyslij then sends no packet at
                        // all; SQL Server answers them.
                        Wyslij(strumien, ((MemoryStream)odpowiedz.BaseStream).ToArray());
                    }
                }
                catch (IOException)
                {
                }
                // Połączenie zamknięte w trakcie transakcji: wycofanie.
                if (transakcja != null)
                    transakcja.Rollback();
            }
        }

        /// <summary>
        /// Jeden komunikat: pakiety z 8-bajtowym nagłówkiem aż do pakietu ze statusem 0x01. Null po
        /// zamknięciu połączenia.
        /// </summary>
        static byte[] Czytaj(Stream strumien, out int typ)
        {
            var wiadomosc = new MemoryStream();
            var naglowek = new byte[8];
            typ = 0;
            do
            {
                if (!CzytajDokladnie(strumien, naglowek))
                    return null;
                typ = naglowek[0];
                var tresc = new byte[(naglowek[2] << 8 | naglowek[3]) - 8];
                if (!CzytajDokladnie(strumien, tresc))
                    return null;
                wiadomosc.Write(tresc, 0, tresc.Length);
            } while ((naglowek[1] & 0x01) == 0);
            return wiadomosc.ToArray();
        }

        static bool CzytajDokladnie(Stream strumien, byte[] bufor)
        {
            for (int i = 0, n; i < bufor.Length; i += n)
                if ((n = strumien.Read(bufor, i, bufor.Length - i)) == 0)
                    return false;
            return true;
        }

        /// <summary>
        /// Odpowiedź (typ 0x04) w pakietach po najwyżej 4096 bajtów.
        /// </summary>
        static void Wyslij(Stream strumien, byte[] dane)
        {
            const int rozmiar = 4096 - 8;
            byte numer = 1;
            for (var i = 0; i < dane.Length; i += rozmiar)
            {
                var n = Math.Min(rozmiar, dane.Length - i);
                var pakiet = new byte[8 + n];
                pakiet[0] = 0x04;
                pakiet[1] = (byte)(i + n == dane.Length ? 0x01 : 0x00);
                pakiet[2] = (byte)((8 + n) >> 8);
                pakiet[3] = (byte)(8 + n);
                pakiet[6] = numer++;
                Buffer.BlockCopy(dane, i, pakiet, 8, n);
                strumien.Write(pakiet, 0, pakiet.Length);
            }
        }

        /// <summary>
        /// Ta sama tabela opcji co u klienta: VERSION serwera, ENCRYPTION = 0x02 (nieobsługiwane),
        /// pozostałe opcje wyzerowane.
        /// </summary>
        static void PreLogin(BinaryWriter odpowiedz, byte[] zadanie)
        {
            var opcje = 0;
            while (zadanie[opcje * 5] != 0xFF)
                opcje++;
            var wartosci = new MemoryStream();
            for (var i = 0; i < opcje; i++)
            {
                var dlugosc = zadanie[i * 5 + 3] << 8 | zadanie[i * 5 + 4];
                var przesuniecie = opcje * 5 + 1 + (int)wartosci.Length;
                odpowiedz.Write(new[] { zadanie[i * 5], (byte)(przesuniecie >> 8), (byte)przesuniecie, (byte)(dlugosc >> 8), (byte)dlugosc });
                var wartosc = new byte[dlugosc];
                if (zadanie[i * 5] == 0)
                    Array.Copy(new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, wartosc, Math.Min(6, dlugosc));
                else if (zadanie[i * 5] == 1)
                    wartosc[0] = 0x02;
                wartosci.Write(wartosc, 0, dlugosc);
            }
            odpowiedz.Write((byte)0xFF);
            odpowiedz.Write(wartosci.ToArray());
        }

        static void Done(BinaryWriter odpowiedz, ushort status, long wiersze)
        {
            odpowiedz.Write((byte)0xFD);
            odpowiedz.Write(status);
            odpowiedz.Write((ushort)0);
            odpowiedz.Write(wiersze);
        }

        static void Blad(BinaryWriter odpowiedz, string komunikat)
        {
            odpowiedz.Write((byte)0xAA);
            odpowiedz.Write((ushort)(4 + 1 + 1 + 2 + komunikat.Length * 2 + 1 + 1 + 4));
            odpowiedz.Write(50000);
            odpowiedz.Write((byte)1);
            odpowiedz.Write((byte)16);
            odpowiedz.Write((ushort)komunikat.Length);
            odpowiedz.Write(komunikat.ToCharArray());
            odpowiedz.Write((byte)0);
            odpowiedz.Write((byte)0);
            odpowiedz.Write(0);
        }
    }
}
