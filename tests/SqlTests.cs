/*
 * Integration tests that run update packages containing SQL scripts against a database served by a
 * separate SqlServer process backed by a SQLite file. The constructor creates the SQLite file with
 * table Ustawienia, starts the server and waits for its first output line. It then creates an
 * instance directory whose Web.Config points at that port. xUnit builds a new instance per test,
 * so each test gets a fresh database, server and directory. Tests check commits and rollbacks by
 * reading the SQLite file directly through Wykonaj, and Dispose clears the connection pools before
 * stopping the server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Data.SqlClient;
using Mono.Data.Sqlite;
using Xunit;
using static MistralAktualizator.Tests.Srodowisko;

namespace MistralAktualizator.Tests
{
    /// <summary>
    /// Skrypty SQL aktualizacji na bazie z Web.Config instancji, tu zastępcy SQL Servera
    /// (stubs/SqlServer) z plikiem SQLite.
    /// </summary>
    public class SqlTests : IDisposable
    {
        /// <summary>
        /// A fixed port is usable because test parallelization is disabled, so only one server runs
        /// at a time.
        /// </summary>
        private const int Port = 14330;
        /// <summary>
        /// This first holds the outer temporary directory containing the database. The constructor
        /// then replaces it with a subdirectory that serves as the instance directory, which keeps
        /// the database out of the files being updated.
        /// </summary>
        private readonly string _katalog = NowyKatalog();
        private readonly string _baza;
        private readonly Process _serwer;

        public SqlTests()
        {
            _baza = Path.Combine(_katalog, "baza.sqlite");
            // A statement that returns no row makes ExecuteScalar yield null, which
            // Convert.ToInt64 turns into 0.
            Wykonaj("CREATE TABLE Ustawienia (Nazwa TEXT)");
            _serwer = Process.Start(new ProcessStartInfo("mono", "\"" + Korzen + "/stubs/SqlServer/bin/Debug/net48/SqlServer.exe\" \"" + _baza + "\" " + Port) { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading one line blocks the constructor until the server has written its first
            // output.
            _serwer.StandardOutput.ReadLine();
            _katalog = NowyKatalog(_katalog);
            File.WriteAllText(_katalog + "/Web.Config", "<?xml version=\"1.0\"?><configuration><connectionStrings><add name=\"MistralConnectionString\" connectionString=\"Data Source=127.0.0.1," + Port + ";Initial Catalog=Mistral;User ID=sa;Password=haslo\" /></connectionStrings></configuration>");
            // The original content lets the tests tell whether the file update was rolled back.
            File.WriteAllText(_katalog + "/stary.txt", "stara treść");
        }

        public void Dispose()
        {
            // Pooled connections are released first, so none are left pointing at the server that
            // is about to be stopped.
            SqlConnection.ClearAllPools();
            // The server may already be gone, because BladZatwierdzenia_WycofujeKatalog kills it
            // from inside the update.
            if (!_serwer.HasExited)
                _serwer.Kill();
            _serwer.WaitForExit();
        }

        private long Wykonaj(string sql)
        {
            using (var polaczenie = new SqliteConnection("Data Source=" + _baza))
            {
                polaczenie.Open();
                return Convert.ToInt64(new SqliteCommand(sql, polaczenie).ExecuteScalar());
            }
        }

        [Fact]
        public void SkryptSql_WykonanyWTransakcjiIUsuniety()
        {
            // Batches are separated by both "GO" and "go". The third batch inserts into the table
            // created by the second, so it only succeeds if the batches run in order.
            var skrypt = "INSERT INTO Ustawienia VALUES ('a');\nGO\nCREATE TABLE Nowa (X INT);\ngo\nINSERT INTO Nowa VALUES (1);\n";
            // The script is marked for execution and deletion, so the test expects the committed
            // rows and the file to be gone afterwards.
            using (new SerwerAktualizacji("5.0.0.2").Plik("stary.txt", "nowa treść").Plik(@"sql\skrypt.sql", skrypt, true, true).Uruchom())
            using (var okno = Aktualizuj(_katalog))
            {
                Assert.Empty(Bledy);
                Assert.Equal("Zakończono", Opis(okno));
                Assert.Equal(1, Wykonaj("SELECT COUNT(*) FROM Ustawienia"));
                Assert.Equal(1, Wykonaj("SELECT X FROM Nowa"));
                Assert.False(File.Exists(_katalog + "/sql/skrypt.sql"));
            }
        }

        [Fact]
        public void BladWDrugimWsadzie_WycofujeTransakcjeIKatalog()
        {
            // The second batch targets a table that does not exist. The test expects the first
            // batch's insert to be rolled back, the file restored and the registry version kept.
            var skrypt = "INSERT INTO Ustawienia VALUES ('a');\nGO\nINSERT INTO Brak VALUES (1);\nGO\n";
            using (new SerwerAktualizacji("5.0.0.2").Plik("stary.txt", "nowa treść").Plik("skrypt.sql", skrypt, true).Uruchom())
            using (Aktualizuj(_katalog))
            {
                Assert.Equal(new[] { "Podczas wykonywania skryptu instalacyjnego wystąpił nieokreślony błąd." }, Bledy);
                Assert.Equal(0, Wykonaj("SELECT COUNT(*) FROM Ustawienia"));
                Assert.Equal("stara treść", File.ReadAllText(_katalog + "/stary.txt"));
                Assert.Equal("5.0.0.1", Rejestr("Version_abc"));
            }
        }

        [Fact]
        public void BladZatwierdzenia_WycofujeKatalog()
        {
            // The Run method kills the SQL server process by its id, so the database connection is
            // lost after the script has run. The test expects this to make the commit fail.
            var zerwij = "namespace Aktualizator { public class Aktualizator { public static void Run() { var p = System.Diagnostics.Process.GetProcessById(" + _serwer.Id + "); p.Kill(); p.WaitForExit(); } } }";
            using (new SerwerAktualizacji("5.0.0.2").Plik("stary.txt", "nowa treść").Plik("skrypt.sql", "INSERT INTO Ustawienia VALUES ('a');\nGO\n", true).Plik("zerwij.c#s", zerwij, true).Uruchom())
            using (Aktualizuj(_katalog))
            {
                Assert.Equal(new[] { "Nie udało się zatwierdzenie transakcji w bazie danych Mistrala." }, Bledy);
                Assert.Equal(0, Wykonaj("SELECT COUNT(*) FROM Ustawienia"));
                Assert.Equal("stara treść", File.ReadAllText(_katalog + "/stary.txt"));
                Assert.Equal("5.0.0.1", Rejestr("Version_abc"));
            }
        }
    }
}
