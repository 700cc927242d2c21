namespace OCRXL
{
    /// <summary>
    /// Recognised header fields of one invoice. Dates and amounts are kept as the raw strings from
    /// the service, so parse them before comparing or sorting.
    /// </summary>
    public class RecognizedElements
    {
        #region Constructor
        /// <summary>
        /// Every property defaults: strings and CurrencyExchange to null, flags to false, so an
        /// unrecognised field reads as null, not empty.
        /// </summary>
        public RecognizedElements()
        {
        }
        #endregion
        #region Properties
        //numer faktury
        public string DocumentNumber { get; set; }

        //Data wystawienia
        public string DateOfIssue { get; set; }

        //Data sprzedaży
        public string DateOfSale { get; set; }

        //Data płatności
        public string DueDate { get; set; }

        //Forma płatności
        public string PaymentForm { get; set; }

        //Numer rachunku bankowego
        public string BankAccountNumber { get; set; }

        //Numer zamówienia
        public string OrderNumber { get; set; }

        //Dokument korekta
        public bool IsCorrection { get; set; }

        //Numer skorygowanego dokumentu
        public string CorrectedDocumentNumber { get; set; }

        //Waluta
        public string Currency { get; set; }

        //Kurs waluty
        public CurrencyExchange CurrencyExchange { get; set; }

        //Język
        public string Language { get; set; }

        //Nr nadwozia
        public string CarBodyNumber { get; set; }

        //Data w zasadzie roku wystawienia faktury
        public bool IsDateInRange { get; set; }
        #endregion

        public string GetCurrencySymbol()
        {
            return Currency;
        }

        /// <summary>
        /// The number of currency units the rate is quoted for; 1 when the service gave none, as
        /// the amounts are divided by it.
        /// </summary>
        public decimal GetExchangeUnit()
        {
            decimal jednostka = CurrencyExchange?.Multiplier ?? 0m;
            return jednostka > 0m ? jednostka : 1m;
        }
    }
}
