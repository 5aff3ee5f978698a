/*
 * Implements a WinForms updater that reads a per-instance license from the registry, asks an
 * update web service whether a newer version exists, downloads the listed files chunk by chunk
 * into a temp folder and installs them into the web application's folder. The selected item of the
 * instance combo box supplies a hash that becomes a suffix on registry value names, so license,
 * version and install path are all read per instance. WykonajAktualizacje runs the whole update on
 * the UI thread and calls Application.DoEvents so progress repaints and a cancel click can set a
 * flag between chunks. Every failure between stopping IIS and committing the SQL transaction ends
 * in Revert, which restores the backup copy, rolls back the transaction and restarts IIS. Each
 * run's log is appended to a file next to the executable.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Configuration;
using System.Web.Configuration;
using System.Data.SqlClient;
using System.Xml;
using Microsoft.Win32;

namespace MistralAktualizator
{
    public partial class MistralAktualizator : Form
    {
        #region Pola

        /// <summary>
        /// Set by bAnuluj_Click while an update runs. The chunk download loop checks it before
        /// every request and aborts the download when it is true. It is cleared before downloading
        /// starts, after an aborted download and again before the backup.
        /// </summary>
        private bool _wcisnietoAnuluj;
        /// <summary>
        /// Decoded license of the selected instance. UtworzInformacjeOLicencji fills it, and it is
        /// rewritten with the new version number after a successful update.
        /// </summary>
        private Licencja.Licencja _licencja;
        /// <summary>
        /// Request object sent with every web service call. It is null while no valid license has
        /// been read, which makes WykonajAktualizacje stop at once and keeps the update button
        /// disabled.
        /// </summary>
        private MistralUpdateWebService.LicenseInfo _license;
        /// <summary>
        /// Cache for InstallPath, where null means the registry has to be read again.
        /// WykonajAktualizacje clears it at the start of every run so the path of the currently
        /// selected instance is used.
        /// </summary>
        private string _installPath;
        private LinkLabel linkLabel2;
        private LinkLabel linkLabel1;
        private Label label4;
        private Label label3;
        private Label lVersion;
        private Label lNazwaLicencji;
        private PictureBox pictureBox1;
        private Button bPowtorz;
        private Button bAnuluj;
        private ProgressBar pbPostepOperacji;
        private Label lOpisOperacji;
        private Label lRozmiarOperacji;
        private Label label1;
        private ComboBox cbInstancja;

        /// <summary>
        /// Katalog, w którym jest zainstalowany Mistral
        /// </summary>
        private string InstallPath
        {
            // Reads the install folder once from the registry value InstallPath plus the instance
            // suffix and caches it. If neither registry key exists, or the value is absent, the
            // hard-coded default folder is used.
            get
            {
                if (_installPath == null)
                {
                    var key = GetMistralKey(false);

                    if (key != null)
                    {
                        var value = key.GetValue("InstallPath" + PrzedrostekZHashemWybranejInstancji, @"c:\inetpub\wwwroot\mistral\");
                        _installPath = value.ToString();
                        // Guarantees a trailing backslash because callers build paths by plain
                        // concatenation, such as InstallPath + file.localFilePath +
                        // file.localFileName. A stored value of c:\app therefore becomes c:\app\.
                        _installPath = _installPath.EndsWith(@"\") ? _installPath : _installPath + @"\";
                    }
                    else
                        _installPath = @"c:\inetpub\wwwroot\mistral\";
                }

                return _installPath;
            }
        }


        /// <summary>
        /// Returns the hash of the instance chosen in cbInstancja. It returns an empty string when
        /// nothing is selected, the item is not an InstancjaMistrala or its Hash is empty.
        /// </summary>
        public string HashWybranejInstancji
        {
            get
            {
                var inst = cbInstancja.SelectedItem as Licencja.InstancjaMistrala;
                if (inst == null || string.IsNullOrEmpty(inst.Hash))
                    return "";
                else
                    return inst.Hash;
            }
        }

        /// <summary>
        /// Suffix appended to registry value names: empty for an instance without a hash, otherwise
        /// an underscore plus the hash. With hash abc, Licencja becomes Licencja_abc and Version
        /// becomes Version_abc.
        /// </summary>
        public string PrzedrostekZHashemWybranejInstancji
        {
            get 
            {
                var hs = HashWybranejInstancji;
                if (string.IsNullOrEmpty(hs))
                    return "";
                else
                    return "_" + hs;
            }
        }
        
        

        #endregion

        public MistralAktualizator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the combo box from the instance list when the form is shown. Selecting index 0
        /// raises SelectedIndexChanged, which already loads that instance's license. With an empty
        /// or null list nothing is selected and the hash suffix stays empty.
        /// </summary>
        private void ZaladujListeInstancji()
        {
            var instancje = Licencja.Licencja.PobierzListeInstancjiMistrala();
            if (instancje != null)
            {
                foreach (var instancja in instancje)
                {
                    cbInstancja.Items.Add(instancja);
                }
            }
            if (cbInstancja.Items.Count > 0)
            {
                cbInstancja.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Reloads the license for the currently selected instance and updates the header labels.
        /// The update button is enabled only when both the decoded license and the request object
        /// exist.
        /// </summary>
        private void PokazInformacjeOLicencji()
        {
            // Also sets _licencja as a side effect. On failure the call has already shown an error
            // dialog through RegisterError, and the description set there is replaced just below.
            _license = UtworzInformacjeOLicencji();

            // If either piece is missing, the labels are blanked and updating stays blocked until
            // another instance is selected.
            if (_licencja == null || _license == null)
            {
                lNazwaLicencji.Text = "";
                lVersion.Text = "";
                SetDescription("Pobieranie licencji nie powiodło się");
                bPowtorz.Enabled = false;
            }
            else
            {
                bPowtorz.Enabled = true;
                if (_licencja != null)
                    lNazwaLicencji.Text = _licencja.NazwaRodzajuMistrala;

                if (_license != null)
                    lVersion.Text = "Wersja " + _license.nrWersji;
                SetDescription("");
            }
        }

        /// <summary>
        /// Stops IIS by running iisreset /STOP and blocking until it exits. It returns true only
        /// for exit code 0. A nonzero code returns false without a dialog, while a failure to start
        /// the process shows an error dialog first.
        /// </summary>
        private bool WylaczIIS()
        {
            SetDescription("Zatrzymywanie serwera IIS.");
            try
            {
                var p = new Process();
                p.StartInfo = new ProcessStartInfo("iisreset", "/STOP");
                p.Start();
                p.WaitForExit();

                return p.ExitCode == 0;
            }
            catch (Exception ex)
            {
                RegisterError("Nie udało się zatrzymanie serwera IIS.", ex);
            }

            return false;
        }

        /// <summary>
        /// Counterpart of WylaczIIS that runs iisreset /START. Callers in this class ignore its
        /// result, so a failed restart is reported only when the process cannot be started.
        /// </summary>
        private bool WlaczIIS()
        {
            SetDescription("Uruchamianie serwera IIS.");
            try
            {
                var p = new Process();
                p.StartInfo = new ProcessStartInfo("iisreset", "/START");
                p.Start();
                p.WaitForExit();

                return p.ExitCode == 0;
            }
            catch (Exception ex)
            {
                RegisterError("Nie udało się uruchomienie serwera IIS.", ex);
            }

            return false;
        }

        /// <summary>
        /// Runs one complete update and returns true only on success. The phases are, in order:
        /// check availability and version, fetch the file list and validate paths, download every
        /// file into a temp folder, back up the install folder, stop IIS, move files into place,
        /// run SQL scripts in one transaction, run or unpack other flagged files, commit, restart
        /// IIS, clean up and store the new version. Failures before IIS is stopped only report and
        /// return; failures after it call Revert.
        /// </summary>
        private bool WykonajAktualizacje(Log log)
        {
            #region Wstępna instalizacja

            // Forces InstallPath to be re-read for the instance selected now, not the one cached
            // on a previous run.
            _installPath = null;
            bAnuluj.Text = "Anuluj";
            // Cancel is disabled while the server is queried. RegisterError, the no-update branch
            // and the download phase enable it again.
            bAnuluj.Enabled = false;

            if (_license == null)
            {
                SetDescription("Przed aktualizowaniem należy najpierw wprowadzić klucz licencyjny.");
                log.Add("Przed aktualizowaniem należy najpierw wprowadzić klucz licencyjny.");
                return false;
            }

            string wersja;

            #endregion

            #region Pobieranie listy plików

            SetDescription("Pobieranie listy plików do zaktualizowania...");
            log.Add("Pobieranie listy plików do zaktualizowania...");
            
            MistralUpdateWebService.Service ws;

            try
            {
                ws = new MistralUpdateWebService.Service();
                log.Add("WebService utworzony");
            }
            catch (Exception ex)
            {
                RegisterError("Nie udało się nawiązać połączenia z serwerem aktualizacji.", ex);
                log.Add(ex, "Nie udało się nawiązać połączenia z serwerem aktualizacji.");
                return false;
            }

            try
            {
                // The response type decides the branch. rsBlad aborts with the server's comment,
                // an availability response with comment nie means there is nothing to update, and
                // any other response is expected to carry the version inside its comment.
                var resp = ws.CzyDostepnaAktualizacja(_license);

                if (resp.type == MistralUpdateWebService.Response.rsBlad)
                {
                    RegisterError("Wystąpił błąd podczas sprawdzania dostępności aktualizacji.", new Exception(resp.comment));
                    log.Add(new Exception(resp.comment), "Wystąpił błąd podczas sprawdzania dostępności aktualizacji.");
                    return false;
                }
                else if (resp.type == MistralUpdateWebService.Response.rsInformacjaODostepnosciAktualizacji && resp.comment == "nie")
                {
                    // Shows the retry button so the user can ask again later. No error dialog is
                    // shown on this exit, unlike the others.
                    bPowtorz.Visible = true;
                    bAnuluj.Enabled = true;
                    SetDescription("Brak dostępnych aktualizacji.");
                    log.Add("Brak dostępnych aktualizacji.");
                    return false;            
                }

                // The version is cut out of the comment by dropping its first five characters and
                // its last one, so an 11-character comment yields a 5-character version. Shorter
                // comments are rejected, and a null comment throws and is reported by the catch
                // below.
                if (resp.comment.Length >= 11)
                {
                    wersja = resp.comment.Substring(5, resp.comment.Length - 6);
                }
                else
                {
                    RegisterError("Serwer aktualizacji nie zwrócił informacji o numerze aktualnej wersji programu Mistral.", null);
                    log.Add("Serwer aktualizacji nie zwrócił informacji o numerze aktualnej wersji programu Mistral.");
                    return false;
                }

            }
            catch (Exception ex)
            {
                RegisterError("Wystąpił błąd podczas sprawdzania dostępności aktualizacji.", ex);
                log.Add(ex, "Wystąpił błąd podczas sprawdzania dostępności aktualizacji.");
                return false;
            }

            MistralUpdateWebService.FileInfo[] files;

            try
            {
                // Each FileInfo supplies a folder relative to InstallPath, a file name, the
                // fileHash used to request chunks, and the executeAfterDownload and
                // deleteAfterExecute flags used in later phases.
                files = ws.PobierzListePlikow(_license);
                log.Add("Pobrano listę plików: " + (files == null ? "null" : files.Length.ToString()));
            }
            catch (Exception ex)
            {
                RegisterError("Nie udało się pobrać listy plików koniecznych do zaktualizowania.", ex);
                log.Add(ex, "Nie udało się pobrać listy plików koniecznych do zaktualizowania.");
                return false;
            }

            // A null or empty list is an error, handled in the else branch at the end of the
            // method.
            if (files != null && files.Length > 0)
            {
                foreach (var file in files)
                {
                    // Every entry is checked before anything is downloaded. Both the target folder
                    // and the full file path must resolve inside InstallPath, so a path whose ..
                    // segments climb out of it stops the whole update.
                    if (!LezyWKataloguInstalacji(InstallPath + file.localFilePath) ||
                        !LezyWKataloguInstalacji(InstallPath + file.localFilePath + file.localFileName))
                    {
                        RegisterError("Plik '" + file.localFileName + "' wskazuje lokalizację poza katalogiem aplikacji.", null);
                        log.Add("Plik '" + file.localFileName + "' wskazuje lokalizację poza katalogiem aplikacji: " + file.localFilePath);
                        return false;
                    }
                }

                #region Tworzenie dodatkowych katalogów

                string tempFolder;
                try
                {
                    do
                    {
                        // Picks random names under the user temp folder until one does not exist.
                        // The trailing separator lets downloaded files be named tempFolder plus
                        // their index.
                        tempFolder = Path.GetTempPath() + Path.GetRandomFileName() + Path.DirectorySeparatorChar;
                    } while (Directory.Exists(tempFolder));

                    Directory.CreateDirectory(tempFolder);
                    log.Add("Utworzono katalog tymczasowy: {0}", tempFolder);
                }
                catch (Exception ex)
                {
                    RegisterError("Nie udało się utworzenie tymczasowego katalogu dla pobieranych plików aktualizacji.", ex);
                    log.Add(ex, "Nie udało się utworzenie tymczasowego katalogu dla pobieranych plików aktualizacji.");
                    return false;
                }

                #endregion

                #region Pobieranie poszczególnych plików do katalogu tymczasowego

                pbPostepOperacji.Visible = true;
                pbPostepOperacji.Minimum = 0;
                pbPostepOperacji.Value = 0;

                try
                {
                    // The total size becomes the progress bar maximum in bytes, so the label
                    // divides by 1024 to show KB. A non-numeric comment makes Convert.ToInt32
                    // throw, which the catch reports.
                    var resp = ws.PobierzRozmiarAktualizacji(_license);
                    if (resp.type == MistralUpdateWebService.Response.rsOK)
                    {
                        pbPostepOperacji.Maximum = Convert.ToInt32(resp.comment);
                        log.Add("Pobrano rozmiar aktualizacji: {0}", pbPostepOperacji.Maximum.ToString());
                    }
                    else
                    {
                        RegisterError(resp.comment, new Exception(resp.comment));
                        log.Add(new Exception(resp.comment), "Błąd podczas pobrania rozmiaru aktualizacji: " + resp.comment);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    RegisterError("Nie udało się pobrać wielkości aktualizacji.", ex);
                    log.Add(ex, "Nie udało się pobrać wielkości aktualizacji.");
                    return false;
                }


                // From here on a click on Anuluj sets the flag instead of closing the form,
                // because bPowtorz_Click has disabled cbInstancja for the duration of the run.
                _wcisnietoAnuluj = false;
                bAnuluj.Enabled = true;

                // Index of the current file in files. The downloaded content is stored in
                // tempFolder under this number, and the install loop recomputes the same numbers
                // by walking files in the same order, so temp file N always belongs to files[N].
                int fileCount = 0;
                
                foreach (var file in files)
                {
                    try
                    {
                        // i is the chunk index sent to PobierzCzescPliku, starting at 0 for each
                        // file.
                        var i = 0;
                        var fileComplete = false;

                        // A file is finished when the server answers rsOK with null fileContent. A
                        // response of any type other than rsOK or rsBlad writes nothing and moves
                        // on to the next index.
                        while (!fileComplete)
                        {
                            SetDescription("Pobieranie pliku " + file.localFileName + "...", pbPostepOperacji.Value / 1024 + "KB z " + pbPostepOperacji.Maximum / 1024 + "KB");
                            log.Add("Pobieranie pliku " + file.localFileName);

                            // Checked before each chunk request. The click that sets the flag can
                            // only run during the Application.DoEvents calls in this loop and in
                            // SetDescription.
                            if (_wcisnietoAnuluj)
                            {
                                SetDescription("Użytkownik anulował operację.");
                                log.Add("Użytkownik anulował operację.");
                                throw new Exception("Użytkownik anulował operację.");
                            }

                            // Requests chunk i of the file identified by fileHash. The size of
                            // each chunk is whatever the server returns.
                            var response = ws.PobierzCzescPliku(_license, file.fileHash, i);

                            if (response != null)
                            {
                                if (response.type == MistralUpdateWebService.Response.rsOK)
                                {
                                    if (response.fileContent != null)
                                    {
                                        // Each chunk is appended, so chunks are written in index
                                        // order. The stream is closed after every write.
                                        using (var fstream = new FileStream(tempFolder + fileCount, FileMode.Append))
                                            fstream.Write(response.fileContent, 0, response.fileContent.Length);

                                        // Value grows only while it stays below Maximum, because
                                        // setting a ProgressBar Value above Maximum throws. If the
                                        // reported size is smaller than the real data, the bar
                                        // stops short instead of failing.
                                        if (pbPostepOperacji.Value + response.fileContent.Length < pbPostepOperacji.Maximum)
                                            pbPostepOperacji.Value += response.fileContent.Length;
                                    }
                                    else
                                        fileComplete = true;

                                }
                                else if (response.type == MistralUpdateWebService.Response.rsBlad)
                                {
                                    // Server-side errors are turned into exceptions so they share
                                    // the cleanup path below.
                                    throw new Exception(response.comment);
                                }
                            }
                            else
                            {
                                log.Add("Serwer aktualizacji nie zwrócił kolejnej części pliku.");
                                throw new Exception("Serwer aktualizacji nie zwrócił kolejnej części pliku.");
                            }

                            // Repaints the form and processes pending input, including the cancel
                            // click, since the download runs on the UI thread.
                            Invalidate();
                            Application.DoEvents();

                            i++;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on any file discards the whole temp folder. A deletion error
                        // is ignored because the update is aborted either way.
                        try
                        {
                            Directory.Delete(tempFolder, true);
                        }
                        catch
                        { }

                        // A user cancel is already described by SetDescription, so the error
                        // dialog is shown only for other failures.
                        if (!_wcisnietoAnuluj)
                        {
                            RegisterError("Nie udało się zapisać pliku '" + file.localFileName + "' do katalogu tymczasowego.", ex);
                            log.Add(ex, "Nie udało się zapisać pliku '" + file.localFileName + "' do katalogu tymczasowego.");
                        }
                        _wcisnietoAnuluj = false;
                        bPowtorz.Visible = true;
                        bAnuluj.Enabled = true;

                        pbPostepOperacji.Visible = false;

                        return false;
                    }

                    fileCount++;
                }

                #endregion

                #region Wykonanie kopii zapasowej aktualnej wersji

                // From the backup onwards the cancel button is disabled and the flag is cleared.
                bAnuluj.Enabled = false;
                _wcisnietoAnuluj = false;

                SetDescription("Wykonywanie kopii zapasowej aplikacji...");
                log.Add("Wykonywanie kopii zapasowej aplikacji...");
                
                string tempCopyFolder;
                try
                {
                    // Chosen the same way as tempFolder but without a trailing separator, which
                    // CopyDirectory adds.
                    tempCopyFolder = Path.GetTempPath() + Path.GetRandomFileName();
                    log.Add("Tworzę kopię zapasową w katalogu: " + tempCopyFolder);
                    while (Directory.Exists(tempCopyFolder))
                        tempCopyFolder = Path.GetTempPath() + Path.GetRandomFileName();
                    Directory.CreateDirectory(tempCopyFolder);
                }
                catch (Exception ex)
                {
                    RegisterError("Nie udało się utworzenie tymczasowego katalogu dla kopii zapasowej aktualnej wersji aplikacji.", ex);
                    log.Add(ex, "Nie udało się utworzenie tymczasowego katalogu dla kopii zapasowej aktualnej wersji aplikacji.");
                    return false;
                }

                try
                {
                    log.Add("Kopiuję pliki CopyDirectory(InstallPath={0}, tempCopyFolder={1}", InstallPath, tempCopyFolder);
                    // Copies the whole install folder except subfolders named miniaturki,
                    // newsletter, obrazki or pliki, at any depth. Revert later copies this backup
                    // back over InstallPath.
                    CopyDirectory(InstallPath, tempCopyFolder, true);
                }
                catch (Exception ex)
                {
                    RegisterError("Nie udało się utworzenie kopii zapasowej aktualnej wersji aplikacji.", ex);
                    log.Add(ex, "Nie udało się utworzenie kopii zapasowej aktualnej wersji aplikacji.");
                    return false;
                }

                #endregion

                #region Wyłączanie IIS

                log.Add("Wyłączam IIS");
                // Files are replaced only while IIS is stopped. If stopping fails, nothing in
                // InstallPath has changed yet, so the method returns without calling Revert.
                if (!WylaczIIS())
                {
                    SetDescription("Nie udało się wyłączenie serwera IIS");
                    log.Add("Nie udało się wyłączenie serwera IIS");
                    return false;
                }

                #endregion

                #region Kopiowanie plików z katalogu tymczasowego do właściwego

                log.Add("Przenoszenie plików do katalogu docelowego");
                // The progress bar is reused with one step per file instead of bytes.
                pbPostepOperacji.Minimum = 0;
                pbPostepOperacji.Maximum = files.Length;
                pbPostepOperacji.Value = 0;
                fileCount = 0;
                foreach (var file in files)
                {
                    SetDescription("Instalowanie pliku " + file.localFileName + "...");
                    log.Add("Instalowanie pliku {0}, InstallPath={1}", file.localFileName, InstallPath);

                    try
                    {
                        // Creates missing target folders so File.Move has a destination. A failure
                        // here rolls everything back.
                        if (!Directory.Exists(InstallPath + file.localFilePath))
                        {
                            log.Add("Tworzę katalog {0}", InstallPath + file.localFilePath);
                            Directory.CreateDirectory(InstallPath + file.localFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        RegisterError("Nie udało się utworzyć katalogu '" + file.localFilePath + "' dla pliku '" + file.localFileName + "'.", ex);
						log.Add(ex, "Nie udało się utworzyć katalogu '" + file.localFilePath + "' dla pliku '" + file.localFileName + "'.");

                        Revert(tempFolder, tempCopyFolder, null, null);

                        return false;
                    }

                    try
                    {
                        log.Add("Przeniesienie pliku do katalogu docelowego");

                        // Any existing file is deleted first because File.Move does not overwrite
                        // an existing destination.
                        if (System.IO.File.Exists(InstallPath + file.localFilePath + file.localFileName))
                        {
                            log.Add("Usuwam plik {0}", InstallPath + file.localFilePath + file.localFileName);
                            File.Delete(InstallPath + file.localFilePath + file.localFileName);
                        }

                        log.Add("Przenoszę plik {0} do {1}", tempFolder + fileCount, InstallPath + file.localFilePath + file.localFileName);
                        // tempFolder + fileCount is the file downloaded for the same position in
                        // files; for example, the third entry was stored as tempFolder\2.
                        File.Move(tempFolder + fileCount, InstallPath + file.localFilePath + file.localFileName);
                    }
                    catch (Exception ex)
                    {
                        RegisterError("Nie udało się przenieść pliku '" + file.localFileName + "' z katalogu tymczasowego do katalogu '" + file.localFilePath + "'.", ex);
						log.Add(ex, "Nie udało się przenieść pliku '" + file.localFileName + "' z katalogu tymczasowego do katalogu '" + file.localFilePath + "'.");

                        Revert(tempFolder, tempCopyFolder, null, null);

                        return false;
                    }

                    fileCount++;
                    pbPostepOperacji.Value++;
                    Invalidate();
                    Application.DoEvents();
                }

                #endregion

                #region Sprawdzanie czy do wykonania jest skrypt SQL i przygotowywanie połączenie z serwerem SQL

                log.Add("Sprawdzanie czy są skrypty SQL w aktualizacji");
                // connection and transaction stay null unless SQL scripts are present. Revert
                // accepts nulls, so later failure paths can pass them without checking.
                SqlConnection connection = null;
                SqlTransaction transaction = null;
                bool saSkryptySQL = false;
                foreach (var file in files)
                {

                    // Only a file that is flagged executeAfterDownload and ends in .sql, compared
                    // case-insensitively, counts as a script. One such file is enough to open a
                    // database connection.
                    if (file.executeAfterDownload && file.localFileName.ToLower().EndsWith(".sql"))
                    {
                        log.Add("saSkryptySQL = true");
                        saSkryptySQL = true;
                        break;
                    }
                }

                // Set when the connectionStrings section had to be decrypted on disk, so it can be
                // encrypted again after the scripts have run.
                bool unProtectRequired = false;

                if (saSkryptySQL)
                {
                    log.Add("Nawiazywanie połączenia z serwerem SQL");

                    #region Nawiązywanie połączenia z serwerem SQL

                    try
                    {
                        // Maps the virtual root to InstallPath so the application's web.config can
                        // be opened without a running web server. Here it is used only to learn
                        // whether connectionStrings is protected.
                        var conFileMap = new WebConfigurationFileMap();
                        conFileMap.VirtualDirectories.Add(
                            "/",
                        new VirtualDirectoryMapping(InstallPath, true));
                        Configuration vproj = WebConfigurationManager.OpenMappedWebConfiguration(conFileMap, "/");

                        var section = vproj.GetSection("connectionStrings") as ConnectionStringsSection;
                        if (section.SectionInformation.IsProtected)
                        {
                            try
                            {
                                var proc = new Process();
                                proc.StartInfo.FileName = "aspnet_regiis.exe";
                                proc.StartInfo.WorkingDirectory = @"C:\Windows\Microsoft.NET\Framework\v2.0.50727";
                                // -pdf decrypts the named section of the web.config in the given
                                // folder in place, and the folder is passed without its trailing
                                // backslash. The working directory is the .NET Framework 2.0
                                // folder that holds aspnet_regiis.exe. A decryption failure is
                                // only reported, and reading the connection string continues.
                                proc.StartInfo.Arguments = "-pdf \"connectionStrings\" \"" + InstallPath.TrimEnd('\\') + "\"";
                                proc.Start();
                                proc.WaitForExit();
                                unProtectRequired = true;
                            }
                            catch (Exception ex)
                            {
                                RegisterError("Błąd podczas rozszyfrowywania", ex);
                            }
                        }

                        // Get the connection string. 
                        log.Add("Ładuję web.config {0}", InstallPath + "Web.Config");

                        // The file is read again as plain XML to take the connectionString
                        // attribute of the add element named MistralConnectionString. If that
                        // element is missing, the null access throws and the catch rolls back.
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(InstallPath + "Web.Config");

                        XmlNode connectionNode =
                            xmlDoc
                                .SelectSingleNode("/configuration/connectionStrings/add[@name='MistralConnectionString']");

                        connection = new SqlConnection(connectionNode.Attributes["connectionString"].Value);
                    }
                    catch (Exception ex)
                    {
                        RegisterError("Nie udało się odczytać ciągu połączenia do bazy danych Mistrala.", ex);
						log.Add(ex, "Nie udało się odczytać ciągu połączenia do bazy danych Mistrala.");

                        Revert(tempFolder, tempCopyFolder, connection, transaction);

                        return false;
                    }

                    try
                    {
                        log.Add("Otwieram połączenie do bazy danych");
                        connection.Open();
                        // All batches of all scripts run in this single transaction. It is
                        // committed only after the non-SQL files have also run, so a failing
                        // program later on also undoes the database changes.
                        transaction = connection.BeginTransaction();
                    }
                    catch (Exception ex)
                    {
						log.Add(ex, "Nie udało się nawiązać połączenia z bazą danych Mistrala i utworzyć transakcji.");
                        RegisterError("Nie udało się nawiązać połączenia z bazą danych Mistrala i utworzyć transakcji.\r\nConnectionString: " + connection.ConnectionString, ex);

                        Revert(tempFolder, tempCopyFolder, connection, transaction);

                        return false;
                    }

                    #endregion

                    #region Wykonywanie skryptów SQL

                    log.Add("Wykonywanie skryptów SQL");
                    pbPostepOperacji.Minimum = 0;
                    pbPostepOperacji.Maximum = files.Length;
                    pbPostepOperacji.Value = 0;
                    foreach (var file in files)
                    {
                        if (file.executeAfterDownload && file.localFileName.ToLower().EndsWith(".sql"))
                        {
                            log.Add("Uruchamianie skryptu SQL " + file.localFileName);
                            SetDescription("Uruchamianie skryptu SQL " + file.localFileName + "...");

                            try
                            {
                                if (System.IO.File.Exists(InstallPath + file.localFilePath + file.localFileName))
                                {
                                    log.Add("Wykonywanie skryptu SQL");

                                    // The script is read from its installed location, where the
                                    // move phase has already placed it.
                                    var lines = System.IO.File.ReadAllLines(InstallPath + file.localFilePath + file.localFileName);

                                    try
                                    {
                                        Cursor.Current = Cursors.WaitCursor;

                                        var q = new StringBuilder();

                                        // Splits the script into batches on lines that consist
                                        // only of GO, case-insensitive and ignoring surrounding
                                        // spaces. The loop runs one step past the last line so a
                                        // final batch without a trailing GO still executes; for
                                        // example, the lines CREATE..., go, INSERT... give two
                                        // commands.
                                        for (var i = 0; i <= lines.Length; i++)
                                        {
                                            // On the extra step the batch runs only if it has
                                            // non-blank text. On normal steps only a GO line
                                            // triggers execution, and that line itself is never
                                            // added to the batch.
                                            if (i == lines.Length ? q.ToString().Trim() != "" : lines[i].Trim().ToUpper() == "GO")
                                            {
                                                var cmd = new SqlCommand(q.ToString(), connection, transaction);
                                                // Each batch may run for up to 300 seconds before
                                                // the command times out.
                                                cmd.CommandTimeout = 300;
                                                try
                                                {
                                                    cmd.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    log.Add(new Exception("Wystąpił błąd podczas wykonywania zapytania [" + q.ToString() + "]\n" + ex.Message), "BŁĄD559");
                                                    // The rethrown message includes the failing batch
                                                    // text, and the catch below rolls the whole
                                                    // transaction back through Revert.
                                                    throw new Exception("Wystąpił błąd podczas wykonywania zapytania [" + q.ToString() + "]\n" + ex.Message);
                                                }
                                                q = new StringBuilder();
                                            }
                                            else if (i < lines.Length)
                                            {
                                                q.AppendLine(lines[i]);
                                            }

                                            // Keeps the window responsive between lines of a long
                                            // script.
                                            Application.DoEvents();
                                        }

                                        Cursor.Current = Cursors.Default;
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Add(ex, "Podczas wykonywania skryptu instalacyjnego wystąpił nieokreślony błąd.");
                                        RegisterError("Podczas wykonywania skryptu instalacyjnego wystąpił nieokreślony błąd.", ex);

                                        Revert(tempFolder, tempCopyFolder, connection, transaction);

                                        return false;
                                    }

                                    // Deleting the executed script is optional and non-fatal. A
                                    // failure only logs and shows a warning box, and the update
                                    // continues.
                                    if (file.deleteAfterExecute)
                                    {
                                        log.Add("Kasowanie pliku ze skryptem po wykonaniu");

                                        try
                                        {
                                            if (System.IO.File.Exists(InstallPath + file.localFilePath + file.localFileName))
                                            {
                                                log.Add("Usuwam plik {0}", InstallPath + file.localFilePath + file.localFileName);
                                                File.Delete(InstallPath + file.localFilePath + file.localFileName);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            log.Add(ex, "Nie udało się usunąć pliku z lokalizacji '" + file.localFilePath + file.localFileName + "', nie ma to jednak wpływu na poprawność aktualizacji. Możesz spróbować później usunąć ten plik ręczne.");
                                            MessageBox.Show("Nie udało się usunąć pliku z lokalizacji '" + file.localFilePath + file.localFileName + "', nie ma to jednak wpływu na poprawność aktualizacji. Możesz spróbować później usunąć ten plik ręczne. Opis błędu: " + ex.Message, "Ostrzeżenie", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        }
                                    }
                                }
                                else
                                {
                                    log.Add("Nie udało się uruchomić skryptu SQL '" + file.localFileName + "' - plik nie istnieje.");
                                    RegisterError("Nie udało się uruchomić skryptu SQL '" + file.localFileName + "' - plik nie istnieje.", null);

                                    Revert(tempFolder, tempCopyFolder, connection, transaction);

                                    return false;
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Add(ex, "Nie udało się uruchomić skryptu SQL '");
                                RegisterError("Nie udało się uruchomić skryptu SQL '" + file.localFileName + "'.", ex);

                                Revert(tempFolder, tempCopyFolder, connection, transaction);

                                return false;
                            }
                        }

                        // Advances once per entry in files, whether or not it is a script, so the
                        // bar ends exactly at files.Length.
                        pbPostepOperacji.Value++;
                        Invalidate();
                        Application.DoEvents();
                    }

                    // Re-encrypts connectionStrings with -pef only after every script has
                    // succeeded. On the failure paths above, Revert copies the backup, which was
                    // taken before decryption, back over InstallPath, and this brings back the
                    // encrypted web.config.
                    if (unProtectRequired)
                    {
                        try
                        {
                            var proc = new Process();
                            proc.StartInfo.FileName = "aspnet_regiis.exe";
                            proc.StartInfo.WorkingDirectory = @"C:\Windows\Microsoft.NET\Framework\v2.0.50727";
                            proc.StartInfo.Arguments = "-pef \"connectionStrings\" \"" + InstallPath.TrimEnd('\\') + "\"";
                            proc.Start();
                            proc.WaitForExit();
                        }
                        catch (Exception ex)
                        {
                            RegisterError("Błąd podczas szyfrowywania", ex);
                        }
                    }

                    #endregion
                }
                #endregion

                #region Uruchamianie pozostałych plików oznaczonych jako executeAfterDownload

                log.Add("Uruchamianie plików oznaczonych jako executeAfterDownload");
                pbPostepOperacji.Minimum = 0;
                pbPostepOperacji.Maximum = files.Length;
                pbPostepOperacji.Value = 0;
                foreach (var file in files)
                {
                    // Second pass over the flagged entries that are not SQL scripts. .zip files
                    // are unpacked, .c#s files are compiled and run in-process, and any other file
                    // is started as a process.
                    if (file.executeAfterDownload && !file.localFileName.ToLower().EndsWith(".sql"))
                    {
                            log.Add("Uruchamianie pliku " + file.localFileName);
                            SetDescription("Uruchamianie pliku " + file.localFileName + "...");

                            if (file.executeAfterDownload)
                            {
                                try
                                {
                                    if (System.IO.File.Exists(InstallPath + file.localFilePath + file.localFileName))
                                    {
                                        if (file.localFileName.ToLower().EndsWith(".zip"))
                                        {
                                            log.Add("Rozpakowywanie pliku ZIP {0}", file.localFileName);

                                            try
                                            {
                                                ICSharpCode.SharpZipLib.Zip.FastZip fz = new ICSharpCode.SharpZipLib.Zip.FastZip();
                                                // Extracts into the zip's own folder and overwrites
                                                // existing files without asking.
                                                fz.ExtractZip(InstallPath + file.localFilePath + file.localFileName, InstallPath + file.localFilePath, ICSharpCode.SharpZipLib.Zip.FastZip.Overwrite.Always, null, "", "", true);
                                            }
                                            catch (Exception ex)
                                            {
                                                log.Add("Nie udało się rozpakować pliku ZIP: {0}", InstallPath + file.localFilePath + file.localFileName);
                                                RegisterError("Nie udało się rozpakować pliku ZIP '" + file.localFileName + "'.", ex);

                                                Revert(tempFolder, tempCopyFolder, connection, transaction);

                                                return false;
                                            }
                                        }
                                        else if (file.localFileName.ToLower().EndsWith(".c#s"))
                                        {
                                            try
                                            {
                                                // The file's text is compiled as C#, and its static
                                                // Aktualizator.Aktualizator.Run method is invoked
                                                // with no arguments. Compile errors and exceptions
                                                // from Run roll the update back.
                                                string code = File.ReadAllText(InstallPath + file.localFilePath + file.localFileName);
                                                ExecuteCode(code);
                                            }
                                            catch (Exception ex)
                                            {
                                                log.Add("Nie udało się wykonać skryptu C#: {0}", InstallPath + file.localFilePath + file.localFileName);
                                                RegisterError("Nie udało się wykonanie skryptu C#.", ex);

                                                Revert(tempFolder, tempCopyFolder, connection, transaction);

                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            log.Add("Wykonywanie pliku {0} ", file.localFilePath + file.localFileName);
                                            var p = new Process();
                                            // The file name stays relative and is started with
                                            // InstallPath as the working directory.
                                            p.StartInfo.WorkingDirectory = InstallPath;
                                            p.StartInfo.FileName = file.localFilePath + file.localFileName;

                                            if (p.Start())
                                            {
                                                // repair.exe is started but not waited for, so its
                                                // exit code is never checked. Every other program
                                                // must finish with exit code 0, or the update is
                                                // rolled back.
                                                if (file.localFileName.ToLower() != "repair.exe")
                                                {
                                                    p.WaitForExit();
                                                    if (p.ExitCode != 0)
                                                    {
                                                        RegisterError("Program '" + file.localFileName + "' zakończył się niepowodzeniem. Aktualizacja zostanie cofnięta", new Exception("Kod błędu zwrócony przez program (ExitCode): " + p.ExitCode));
                                                        log.Add(new Exception("Kod błędu zwrócony przez program (ExitCode): " + p.ExitCode), "Program '" + file.localFileName + "' zakończył się niepowodzeniem. Aktualizacja zostanie cofnięta");

                                                        Revert(tempFolder, tempCopyFolder, connection, transaction);

                                                        return false;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                RegisterError("Nie udało się uruchomić pliku '" + file.localFileName + "'", new Exception("Kod błędu zwrócony przez program (ExitCode): " + p.ExitCode));
                                                log.Add(new Exception("Kod błędu zwrócony przez program (ExitCode): " + p.ExitCode), "Nie udało się uruchomić pliku '" + file.localFileName + "'");

                                                Revert(tempFolder, tempCopyFolder, connection, transaction);

                                                return false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        log.Add("Nie udało się uruchomić pliku '" + file.localFileName + "' - plik nie istnieje.");
                                        RegisterError("Nie udało się uruchomić pliku '" + file.localFileName + "' - plik nie istnieje.", null);

                                        Revert(tempFolder, tempCopyFolder, connection, transaction);

                                        return false;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Add("Nie udało się uruchomić pliku '" + file.localFileName + "'.");
                                    RegisterError("Nie udało się uruchomić pliku '" + file.localFileName + "'.", ex);

                                    Revert(tempFolder, tempCopyFolder, connection, transaction);

                                    return false;
                                }
                            }

                            // Deleting the executed file is best-effort. A failure shows a warning
                            // and the update goes on.
                            if (file.executeAfterDownload && file.deleteAfterExecute)
                            {
                                log.Add("Usuwam plik " + InstallPath + file.localFilePath + file.localFileName);
                                try
                                {
                                    if (System.IO.File.Exists(InstallPath + file.localFilePath + file.localFileName))
                                        System.IO.File.Delete(InstallPath + file.localFilePath + file.localFileName);
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Nie udało się usunąć pliku z lokalizacji '" + file.localFilePath + file.localFileName + "', nie ma to jednak wpływu na poprawność aktualizacji. Możesz spróbować później usunąć ten plik ręczne. Opis błędu: " + ex.Message, "Ostrzeżenie", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    log.Add(ex, "Nie udało się usunąć pliku z lokalizacji '" + file.localFilePath + file.localFileName);
                                }
                            }
                        }

                    // One step per entry of files, whether or not that entry was executed.
                    pbPostepOperacji.Value++;
                    Invalidate();
                    Application.DoEvents();
                }

                #endregion

                #region Zamykanie połączenia SQL i zatwierdzenie transakcji

                if (saSkryptySQL)
                {
                    log.Add("Zatwierdzanie transakcji SQL i zamykanie połączenia");

                    #region Zamykanie połączenia z serwerem SQL

                    // Committing here makes the database changes permanent only after every file
                    // has been installed and every program has run.
                    if (connection != null && transaction != null)
                    {
                        try
                        {
                            transaction.Commit();
                            connection.Close();
                            connection.Dispose();
                        }
                        catch (Exception ex)
                        {
                            log.Add(ex, "Nie udało się zatwierdzenie transakcji w bazie danych Mistrala.");
                            RegisterError("Nie udało się zatwierdzenie transakcji w bazie danych Mistrala.", ex);


                            Revert(tempFolder, tempCopyFolder, connection, transaction);

                            return false;
                        }
                    }

                    #endregion
                }

                #endregion

                #region Włączanie IIS

                log.Add("Włączam IIS");

                // IIS is restarted before cleanup, and its result is not checked.
                WlaczIIS();

                #endregion

                #region Czyszczenie plików tymczasowych

                log.Add("Czyszczę dane tymczasowe tempCopyFolder={0}, tempFolder={1}", tempCopyFolder, tempFolder);

                // The files of tempFolder were moved into InstallPath, so only the folders are
                // removed here. Deletion errors are ignored because the installed files are
                // already in place.
                try
                {
                    Directory.Delete(tempCopyFolder, true);
                    Directory.Delete(tempFolder, true);
                }
                catch { }

                #endregion

                #region Zapisywanie nowej wersji w rejestrze

                // The version parsed from the server comment is stored only when it is non-blank.
                if (wersja != null && wersja.Trim() != "")
                {
                    log.Add("Zapisanie nowej wersji mistrala {0}", wersja);

                    try
                    {
                        RegistryKey licenseKey;
                        string licenseString;
                        RegistryKey verKey;
                        log.Add("Pobieram klucz Licencja" + PrzedrostekZHashemWybranejInstancji);
                        licenseKey = GetMistralKey(false);
                        // A missing key or a missing Licencja value throws here and makes the
                        // method return false. By then the new files are installed and IIS is
                        // running, so no rollback happens.
                        licenseString = licenseKey.GetValue("Licencja" + PrzedrostekZHashemWybranejInstancji).ToString();
                        licenseKey.Close();
                        log.Add("Pobrano klucz Licencja" + PrzedrostekZHashemWybranejInstancji);
                        // An empty license string skips the rewrite, but the Version value is
                        // still written.
                        if (licenseString != "")
                        {
                            log.Add("Wczytuję licencję z rejestru, hashinstancji={0}", HashWybranejInstancji);
                            // The stored license is decoded with the instance hash, given the new
                            // version and encoded back, so the license itself carries the version
                            // too.
                            _licencja = Licencja.Licencja.Deserialize(HashWybranejInstancji, licenseString);
                            _licencja.NrWersji = wersja;
                            licenseString = _licencja.Serialize();
                            log.Add("Wczytalem licencję z rejestru, hashinstancji={0}", HashWybranejInstancji);
                            // Reopened writable, which needs write access to the key under
                            // HKEY_LOCAL_MACHINE.
                            licenseKey = GetMistralKey(true); 
                            licenseKey.SetValue("Licencja" + PrzedrostekZHashemWybranejInstancji, licenseString);
                            licenseKey.Close();
                            log.Add("Zapisalem licencję do rejestru, klucz={0}", "Licencja" + PrzedrostekZHashemWybranejInstancji);                            
                        }
                        
                        verKey = GetMistralKey(true); 
                        verKey.SetValue("Version" + PrzedrostekZHashemWybranejInstancji, wersja);
                        verKey.Close();
                        log.Add("Zapisalem nowy numer wersji do rejestru, klucz={0}, wersja={1}", "Version" + PrzedrostekZHashemWybranejInstancji, wersja);
                    }
                    catch (Exception ex)
                    {
						log.Add(ex, "Wystąpił błąd podczas zapisu do rejestru");
                        RegisterError("Wystąpił błąd podczas zapisu do rejestru", ex);
                        return false;
                    }
                }

                #endregion

                #region Rejestracja zakończenia aktualizacji

                // Reporting completion to the server is best-effort. Any exception is swallowed,
                // and the update still counts as successful.
                try
                {
                    _license.nrWersji = wersja;
                    ws.RejestrujZakonczenieAktualizacji(_license);
                    log.Add("Zarejestrowano zakonczenie aktualizacji");
                }
                catch
                {
                }

                #endregion

                lVersion.Text = "Wersja " + wersja;
                SetDescription("Zakończono");
            }
            else
            {
                // Reached when the server returned a null or empty list.
                log.Add("Nie udało się pobranie listy plików do zaktualizowania - serwer zwrócił pustą listę");
                RegisterError("Nie udało się pobranie listy plików do zaktualizowania - serwer zwrócił pustą listę", null);
                return false;
                
            }

            // Cancel becomes a close button. bPowtorz_Click re-enables cbInstancja afterwards,
            // which makes bAnuluj_Click close the form.
            bAnuluj.Text = "Zamknij";
            bAnuluj.Enabled = true;

            log.Add("Aktualizacja zakończona");
            
            return true;
        }

        /// <summary>
        /// Builds the web service request from the registry by reading the Licencja value for the
        /// selected instance, decoding it into _licencja and copying its fields. It returns null,
        /// after an error dialog, when the key or value is missing, the value is empty or it cannot
        /// be decoded.
        /// </summary>
        private MistralUpdateWebService.LicenseInfo UtworzInformacjeOLicencji()
        {
            SetDescription("Odczytywanie pliku z licencją...");

            string licenseString;

            RegistryKey verKey;
            try
            {
                verKey = GetMistralKey(false);
                // A missing key makes GetMistralKey return null, and a missing value makes
                // GetValue return null. Both throw here and land in the catch, as does the
                // explicit throw for an empty string.
                licenseString = verKey.GetValue("Licencja" + PrzedrostekZHashemWybranejInstancji).ToString();
                verKey.Close();

                if (licenseString == "")
                    throw new Exception();
            }
            catch
            {
                RegisterError("Nie udało się odnaleźć pliku z licencją - program niezarejestrowany", null);
                return null;
            }

            _licencja = Licencja.Licencja.Deserialize(HashWybranejInstancji, licenseString);

            if (_licencja == null)
            {
                RegisterError("Nie udało się sparsować pliku z licencją", null);
                return null;
            }
            else
            {
                var li = new MistralUpdateWebService.LicenseInfo();
                li.kluczMistrala = _licencja.KluczRejestracyjny;
                li.hashRejestracji = _licencja.HashRejestracji;
                // Always sent as an empty string.
                li.nrSeryjnyWindows = "";
                li.nrWersji = _licencja.NrWersji;
                li.rodzajMistrala = (int)_licencja.RodzajMistrala;
                try
                {
                    verKey = GetMistralKey(false);
                    // The separate Version value, when present, overrides the version stored
                    // inside the license, in both the request and _licencja. When it is absent,
                    // the license's own version is kept, and any error here is ignored.
                    li.nrWersji = _licencja.NrWersji = verKey.GetValue("Version" + PrzedrostekZHashemWybranejInstancji, _licencja.NrWersji).ToString();
                    verKey.Close();
                }
                catch
                {

                }

                return li;
            }
        }

        #endregion

        /// <summary>
        /// Shows the Error dialog modally, then makes the retry and cancel buttons usable and sets
        /// the failure text. It does not stop the caller, which still has to return or continue
        /// itself.
        /// </summary>
        private void RegisterError(string trescBledu, Exception ex)
        {
            var err = new Error(trescBledu, ex);
            err.ShowDialog();

            bPowtorz.Visible = true;
            bAnuluj.Enabled = true;

            SetDescription("Aktualizacja zakończyła się niepowodzeniem.");
        }

        /// <summary>
        /// cbInstancja is disabled only while an update runs, so it tells the two modes apart. Idle
        /// clicks close the form, while clicks during an update only set the cancel flag that the
        /// download loop checks.
        /// </summary>
        private void bAnuluj_Click(object sender, EventArgs e)
        {
            if (cbInstancja.Enabled)
                Close();
            else
                _wcisnietoAnuluj = true;
        }

        /// <summary>
        /// Locks the controls, runs one update with a fresh Log and appends that log to disk
        /// whether or not the run succeeded. On failure the button text changes to Powtórz for the
        /// next attempt.
        /// </summary>
        private void bPowtorz_Click(object sender, EventArgs e)
        {
            bPowtorz.Enabled = false;
            bAnuluj.Enabled = false;
            cbInstancja.Enabled = false;

            var log = new Log();
            if (!WykonajAktualizacje(log))
                bPowtorz.Text = "Powtórz";

            ZapiszLog(log.ToString());

            bPowtorz.Enabled = true;
            bAnuluj.Enabled = true;
            cbInstancja.Enabled = true;
        }

        /// <summary>
        /// Appends to MistralAktualizator.log in the executable's folder. Write errors are
        /// swallowed so logging never interrupts the update flow.
        /// </summary>
        private void ZapiszLog(string tresc)
        {
            try
            {
                File.AppendAllText(Path.Combine(Application.StartupPath, "MistralAktualizator.log"), tresc);
            }
            catch
            { }
        }

        /// <summary>
        /// Returns true when sciezka resolves inside InstallPath or is the install folder itself.
        /// GetFullPath resolves .. segments first, so c:\app\ plus ..\x\ becomes c:\x\ and fails.
        /// Because InstallPath keeps its trailing backslash, a sibling such as c:\app2 does not
        /// match the prefix c:\app\. An invalid path makes GetFullPath throw and counts as outside.
        /// </summary>
        private bool LezyWKataloguInstalacji(string sciezka)
        {
            try
            {
                var katalog = Path.GetFullPath(InstallPath);
                var pelna = Path.GetFullPath(sciezka);
                return pelna.StartsWith(katalog, StringComparison.OrdinalIgnoreCase) ||
                       pelna.Equals(katalog.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Recursively copies src into dst, creating dst as needed and overwriting existing files.
        /// With pominKatalogiMiniatur set, subfolders named miniaturki, newsletter, obrazki or
        /// pliki (case-insensitive) are skipped at every level. Revert passes false, so everything
        /// in the backup is copied back.
        /// </summary>
        private void CopyDirectory(string src, string dst, bool pominKatalogiMiniatur)
        {
            // Appending the separator lets child paths be built as dst plus the entry name.
            if (dst[dst.Length - 1] != Path.DirectorySeparatorChar) dst += Path.DirectorySeparatorChar;
            if (!Directory.Exists(dst)) Directory.CreateDirectory(dst);
            string[] filePaths = Directory.GetFileSystemEntries(src);
            foreach (string path in filePaths)
            {
                if (Directory.Exists(path))
                {
                    var dir = path.ToLower();
                    if (!pominKatalogiMiniatur ||
                        (!dir.EndsWith(@"\miniaturki") && 
                        !dir.EndsWith(@"\newsletter") && 
                        !dir.EndsWith(@"\obrazki") &&
                        !dir.EndsWith(@"\pliki")))
                        CopyDirectory(path, dst + Path.GetFileName(path), pominKatalogiMiniatur);
                }
                else
                {
                    File.Copy(path, dst + Path.GetFileName(path), true);
                }

            }
        }

        /// <summary>
        /// Sets the status and size labels and pumps the message loop so the change shows at once,
        /// since the update runs on the UI thread.
        /// </summary>
        private void SetDescription(string text, string rozmiar)
        {
            lOpisOperacji.Text = text;
            lRozmiarOperacji.Text = rozmiar;
            this.Invalidate();
            Application.DoEvents();
        }

        /// <summary>
        /// Clears the size label.
        /// </summary>
        private void SetDescription(string text)
        {
            SetDescription(text, "");
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("http://www.vendor.example/");
        }

        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("mailto:wsparcie@vendor.example");
        }

        /// <summary>
        /// Opens Software\Mistral under HKEY_LOCAL_MACHINE and falls back to the Wow6432Node copy,
        /// which holds 32-bit registry entries on 64-bit Windows. It returns null when neither
        /// exists, and callers either check for that or let the resulting exception reach their
        /// catch.
        /// </summary>
        private static RegistryKey GetMistralKey(bool writable)
        {
            return Registry.LocalMachine.OpenSubKey(@"Software\Mistral", writable) ??
                   Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Mistral", writable);
        }

        /// <summary>
        /// Metoda służąca do przywrócenia plików do poprzedniego stanu jeżeli wystąpił błąd podczas instalacji.
        /// </summary>
        /// <param name="tempFolder">Katalog, w którym znajdują się tymczasowe pliki aktualizacji.</param>
        /// <param name="tempCopyFolder">Katalog, w którym znajdują się kopie zapasowe plików.</param>
        /// <param name="connection">Połączenie z bazą danych.</param>
        /// <param name="transaction">Wykonywana transakcja.</param>
        private void Revert(string tempFolder, string tempCopyFolder, SqlConnection connection, SqlTransaction transaction)
        {
            // The steps run in order: roll back and close the database, copy the backup over
            // InstallPath, then delete both temp folders. A failure in the copy or the deletions
            // shows an error naming the backup folder. IIS is restarted in every case.
            try
            {
                // Database errors during rollback are swallowed so the file restore still runs.
                if (connection != null)
                {
                    try
                    {
                        if (transaction != null)
                            transaction.Rollback();
                        connection.Close();
                        connection.Dispose();
                    }
                    catch
                    { }
                }
                // Restores all backed-up files and overwrites those the update replaced. Files
                // with no counterpart in the backup are left as they are.
                CopyDirectory(tempCopyFolder, InstallPath, false);
                Directory.Delete(tempCopyFolder, true);
                Directory.Delete(tempFolder, true);
            }
            catch (Exception ex)
            {
                RegisterError("Nie udało się przywrócenie poprzedniej wersji aplikacji z kopii zapasowej '" + tempCopyFolder + "'.", ex);
            }
            WlaczIIS();
            SetDescription("Aktualizacja zakończyła się niepowodzeniem.");
        }

        /// <summary>
        /// Changing the instance reloads its license and version. InstallPath is refreshed only at
        /// the start of the next update.
        /// </summary>
        private void cbInstancja_SelectedIndexChanged(object sender, EventArgs e)
        {
            PokazInformacjeOLicencji();
        }

        private void MistralAktualizator_Shown(object sender, EventArgs e)
        {
            // Loading the list already triggers a license load through SelectedIndexChanged when
            // an instance exists. This second call also covers an empty list, where the unsuffixed
            // registry values are read.
            ZaladujListeInstancji();
            PokazInformacjeOLicencji();
        }


        /// <summary>
        /// Gets the runtime compilation results as an assembly.
        /// </summary>
        /// <returns>A <see cref="System.Reflection.Assembly"/> object.</returns>
        private System.Reflection.Assembly BuildAssembly(string code)
        {
            // Compiles the code with the C# CodeDom compiler into an in-memory assembly that
            // references only the five listed framework assemblies.
            var csc = new Microsoft.CSharp.CSharpCodeProvider();
            var icc = csc.CreateCompiler();

            var cp = new System.CodeDom.Compiler.CompilerParameters();
            cp.GenerateExecutable = false;
            cp.GenerateInMemory = true; //false spowoduje zapisanie dll

            cp.ReferencedAssemblies.Add("System.dll");
            cp.ReferencedAssemblies.Add("System.Data.dll");
            cp.ReferencedAssemblies.Add("System.Drawing.dll");
            cp.ReferencedAssemblies.Add("System.Windows.Forms.dll");
            cp.ReferencedAssemblies.Add("System.Xml.dll");

            // Compilation errors are collected, with line and column, into one exception message,
            // which the caller reports before rolling back.
            var cr = icc.CompileAssemblyFromSource(cp, code);

            if (cr.Errors.HasErrors)
            {
                var strErrMsg = new StringBuilder("Compiler Errors :\r\n");

                foreach (System.CodeDom.Compiler.CompilerError err in cr.Errors)
                {
                    strErrMsg.AppendFormat("Line {0},{1}\t: {2}\n", err.Line, err.Column, err.ErrorText);
                }

                throw new Exception(strErrMsg.ToString());
            }

            return cr.CompiledAssembly;
        }

        /// <summary>
        /// Compiles the code and invokes the public method Run of type Aktualizator.Aktualizator
        /// with args, returning whatever Run returns. The target passed to Invoke is null, so Run
        /// has to be static. A missing type or method leads to an exception that the caller turns
        /// into a rollback.
        /// </summary>
        public object ExecuteCode(string code, params object[] args)
        {
            var assembly = BuildAssembly(code);
            Type t = assembly.GetType("Aktualizator.Aktualizator");
            var mi = t.GetMethod("Run");

            // prepare an array with the arguments.
            // for static method , pass null as the first argument.
            return mi.Invoke(null, args);
        }


    }
}
