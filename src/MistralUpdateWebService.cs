/*
 * SOAP client for the update server, plus the types exchanged with it. Each of the five Service
 * methods passes its arguments to Invoke under the operation's name and casts the first returned
 * element to the declared type. Method names, parameter names and field names therefore all shape
 * the XML on the wire. The address comes from the static field, which is filled before any
 * instance exists. LicenseInfo identifies the installation in every call, FileInfo describes one
 * file to fetch, and Response carries a status code, a comment and optional file bytes.
 */
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace MistralAktualizator.MistralUpdateWebService
{
    /// <summary>
    /// Klient usługi SOAP serwera aktualizacji (SOAP 1.1, document/literal). Adres z appSettings.
    /// </summary>
    [WebServiceBinding(Name = "ServiceSoap", Namespace = "http://tempuri.org/")]
    public class Service : SoapHttpClientProtocol
    {
        /// <summary>
        /// Czytany raz, przed konstruktorem klasy bazowej: pod Mono podmienia on system konfiguracji
        /// na webowy, w którym appSettings programu są puste.
        /// </summary>
        private static readonly string AdresUslugi;

        static Service()
        {
            AdresUslugi = ConfigurationManager.AppSettings["MistralUpdateWebService"];
        }

        public Service()
        {
            Url = AdresUslugi;
        }

        [SoapDocumentMethod("http://tempuri.org/CzyDostepnaAktualizacja")]
        public Response CzyDostepnaAktualizacja(LicenseInfo license)
        {
            return (Response)Invoke("CzyDostepnaAktualizacja", new object[] { license })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/PobierzListePlikow")]
        public FileInfo[] PobierzListePlikow(LicenseInfo license)
        {
            return (FileInfo[])Invoke("PobierzListePlikow", new object[] { license })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/PobierzRozmiarAktualizacji")]
        public Response PobierzRozmiarAktualizacji(LicenseInfo license)
        {
            return (Response)Invoke("PobierzRozmiarAktualizacji", new object[] { license })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/PobierzCzescPliku")]
        public Response PobierzCzescPliku(LicenseInfo license, string fileHash, int partNumber)
        {
            return (Response)Invoke("PobierzCzescPliku", new object[] { license, fileHash, partNumber })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/RejestrujZakonczenieAktualizacji")]
        public Response RejestrujZakonczenieAktualizacji(LicenseInfo license)
        {
            return (Response)Invoke("RejestrujZakonczenieAktualizacji", new object[] { license })[0];
        }
    }

    /// <summary>
    /// XmlSerializer writes these public fields as elements in declaration order under their exact
    /// names, so renaming or reordering them changes the request.
    /// </summary>
    public class LicenseInfo
    {
        public string kluczMistrala;
        public string hashRejestracji;
        public string nrSeryjnyWindows;
        public string nrWersji;
        public int rodzajMistrala;
    }

    /// <summary>
    /// Shares its name with System.IO.FileInfo, so code importing both namespaces must qualify it.
    /// </summary>
    public class FileInfo
    {
        public string localFilePath;
        public string localFileName;
        public string fileHash;
        public bool executeAfterDownload;
        public bool deleteAfterExecute;
    }

    public class Response
    {
        /// <summary>
        /// Constants are not serialized; only type travels, holding one of these three values.
        /// </summary>
        public const int rsOK = 0;
        public const int rsBlad = 1;
        public const int rsInformacjaODostepnosciAktualizacji = 2;

        public int type;
        public string comment;
        /// <summary>
        /// Sent as base64 text inside the XML.
        /// </summary>
        public byte[] fileContent;
    }
}
