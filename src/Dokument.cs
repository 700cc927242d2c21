using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace OCRXL
{
  /// <summary>
  /// Dates are plain strings, so the order DataWyst, then DataZak and DataWplywu, then Termin
  /// described below is a rule for the caller; no check exists here.
  /// </summary>
  [ComVisible(false)]
  public class Dokument
  {
    /// <summary>
    /// Date, Pole obowiązkowe, nie więcej niż Termin
    /// </summary>
    public string DataWyst;
    /// <summary>
    /// Date opcjonalne, nie więcej niż DataWyst, ale mniej lub równe Termin
    /// </summary>
    public string DataZak;
    /// <summary>
    /// Date opcjonalne, musi być mniej lub równe Termin
    /// </summary>
    public string DataWplywu;
    /// <summary>
    /// Date obowiązkowe, musi być równe lub większe od DataWyst
    /// </summary>
    public string Termin;
    /// <summary>
    /// String(20) opcjonalne
    /// </summary>
    public string Numer;
    /// <summary>
    /// String(1) opcjonalna, wartość z zakresu 0 do 1
    /// 0 – nie
    /// 1 – tak jako brak wartości lub innej niż 0,
    /// pole obowiązkowe dla faktur zakupu rejestrowanych w rejestrach VAT.
    /// </summary>
    public string PodatnikCzynny;
    /// <summary>
    /// String(20) opcjonalne
    /// </summary>
    public string PodmiotNip;
    /// <summary>
    /// String(35) opcjonalne, dla potrzeb domyślnej formy płatności
    /// </summary>
    public string PlatnikNrRachunku;
    /// <summary>
    /// String opcjonalne, dla potrzeb domyślnej formy płatności.
    /// </summary>
    public string FormaPlt;
    /// <summary>
    /// May be null after deserialisation when the source leaves it out.
    /// </summary>
    public Kontrahent Knt;
    /// <summary>
    /// VAT lines; the list may be null rather than empty if absent, so check it before iterating.
    /// </summary>
    public List<PozycjeDok> Pozycje;
    /// <summary>
    /// Payment schedule, with the same null-or-empty caveat as Pozycje.
    /// </summary>
    public List<PlatnosciDok> Platnosci;
  }
}
