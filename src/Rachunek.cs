using System.Runtime.InteropServices;

namespace OCRXL
{
  /// <summary>
  /// Hidden from COM; Domyslny is a string flag of "0" or "1", not a bool, so the JSON carries it
  /// as text.
  /// </summary>
  [ComVisible(false)]
  public class Rachunek
  {
    /// <summary>
    /// String opcjonalne, jednak jeżeli wysłany zostanie NrRachunku, to obowiązkowe.
    /// </summary>
    public string SchFormaPlt;
    /// <summary>
    /// String(255)
    /// </summary>
    public string SchBankNr;
    /// <summary>
    /// String(1) opcjonalna, wartość z zakresu 0 do 1
    /// 0 – nie
    /// 1 – tak
    /// </summary>
    public string Domyslny;
    /// <summary>
    /// String(50) opcjonalne, wypełniane wartością z rkb.IBAN
    /// 
    /// </summary>
    public string RachunekIBAN;
    /// <summary>
    /// String (255) obowiązkowe, wypełniane wartością z rkb.BankNr
    /// </summary>
    public string NrRachunku;

    /// <summary>
    /// The explicit empty constructor lets a serializer build an instance and fill the public
    /// fields one by one.
    /// </summary>
    public Rachunek()
    {
    }
  }
}
