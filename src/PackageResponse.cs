using Newtonsoft.Json;

namespace OCRXL
{
    /// <summary>
    /// Status of the subscription package returned by the service. Properties are bound by name, so
    /// renaming one breaks mapping unless a JsonProperty attribute is added.
    /// </summary>
    public class PackageResponse
    {
        #region Constructor
        public PackageResponse()
        {
            // Both messages start empty rather than null, so callers can show them without a null
            // check when the answer omits them.
            this.ErrorMessage = string.Empty;
            this.NumberOfDocumentsMessage = string.Empty;
        }
        #endregion
        #region Properties
        //pakiet jest aktywny
        public bool IsActivePackage { get; set; }

        //informacja, czy podpisane są umowy
        public bool IsAgreementsSigned { get; set; }

        //limit pozostałych dokumentów
        public int NumberOfDocuments { get; set; }

        //informacja, dlaczego pozostało 0 dokumentów
        public string NumberOfDocumentsMessage { get; set; }

        //data ważności pakietu
        public int PackageExpirationDate { get; set; }

        //opis błędu gdy otrzymano informacje o blednym/wygaslym kluczu
        public string ErrorMessage { get; set; }

        //informacja czy pakiet jest demo
        public bool IsDemo { get; set; }

        //informacja czy jest to pakiet API
        public bool IsApi { get; set; }

        //informacja czy to pakiet płatny
        public bool IsPaidPackage { get; set; }

        #endregion
    }
}
