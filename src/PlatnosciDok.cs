/*
 * One payment entry of a document: due date, payment form, amount and type, all held as strings.
 */
using System.Runtime.InteropServices;
namespace OCRXL
{
  [ComVisible(false)]
  public class PlatnosciDok
  {
    public string Termin;
    public string FormaPlt;
    public string Kwota;
    /// <summary>
    /// Należność
    /// Zobowiązanie
    /// Należność_RR
    /// Zobowiązanie_RR
    /// </summary>
    public string Typ;
  }
}
