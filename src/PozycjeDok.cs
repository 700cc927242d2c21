using System.Runtime.InteropServices;

namespace OCRXL
{
  /// <summary>
  /// Hidden from COM; one VAT line of the invoice.
  /// </summary>
  [ComVisible(false)]
  public class PozycjeDok
  {
    /// <summary>
    /// String zwracany obowiązkowo, jeżeli etap działania OCR nie zwróci wartości albo zapytanie w DL będzie źle sformatowane.
    /// 
    /// Wartość domyślna zostanie wprowadzona pod tym samym id.
    /// 
    /// Lista dostępnych stawek na serwerze DocuLook (Dostępne wartości OCRport: st)
    /// </summary>
    public string StawkaVat;
    /// <summary>
    /// String zwracany obowiązkowo, jeżeli etap działania OCR nie zwróci wartości albo zapytanie w DL będzie źle sformatowane.
    /// 
    /// Wartość domyślna zostanie wprowadzona pod tym samym id.
    /// 
    /// Lista dostępnych stawek na serwerze DocuLook (Dostępne wartości OCRport: sv)
    /// </summary>
    public string StatusVat;
    /// <summary>
    /// Amounts are strings, so number and decimal-separator format depend on the producer; parse
    /// with an explicit culture.
    /// </summary>
    public string Netto;
    public string Vat;
  }
}
