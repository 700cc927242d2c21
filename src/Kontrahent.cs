using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace OCRXL
{
  /// <summary>
  /// Hidden from COM so only the .NET side builds and reads it; the public fields are what
  /// Newtonsoft.Json serialises by name, so renaming a field changes the wire format.
  /// </summary>
  [ComVisible(false)]
  public class Kontrahent
  {
    /// <summary>
    /// String(20), Pole obligatoryjne, format Akronim z GIDFirma, ewentualne skrócenie do n znaków; n = 20 – ostatnie znaki wyliczonego akronimu
    /// </summary>
    public string Akronim;
    /// <summary>
    /// String (1) obligatoryjne lub niepodawaneprzypadku niemożliwości ustalenia rodzaju podmiotu. Z reguły musi istnieć dostępna książka adresowa, pozwalająca odtworzyć podmiot o danym akronimie, pytana właśnie w celu ustalenia rodzaju. Na niektóre z parametrów (między innymi Rejestr VAT, domyślne rodzaje dokumentów sprzedaży) można mieć wpływ na etapie konfiguracji programu.
    /// </summary>
    public string Rodzaj;
    /// <summary>
    /// String (1) opcjonalna, wartość z zakresu 0 do 2
    /// 0 – nie
    /// 1 – tak
    /// 2 – na zasadach UE
    /// </summary>
    public string Eksport;
    /// <summary>
    /// String (maks. 20) opcjonalne
    /// </summary>
    public string PlatnikVat;
    /// <summary>
    /// String obligatoryjne. Na etapie konfiguracji parametrów OCR.XL można wybrać domyślną formę płatności, która nie będzie uwzględniana w wysyłanym pod DocuLook zapytaniu, ale jeżeli Użytkownik wyśle inną, to właśnie ona wygra na etapie eksportu faktury.
    /// </summary>
    public string FormaPlt;
    /// <summary>
    /// Obowiązkowe są adresy Z i O.
    /// </summary>
    public List<Adres> Adresy;
    /// <summary>
    /// Na etapie konfiguracji parametrów OCR.XL można wybrać domyślny rachunek, który nie będzie uwzględniany w wysyłanym pod DocuLook zapytaniu, ale jeżeli Użytkownik wyśle inny, to właśnie on wygra na etapie eksportu faktury
    /// </summary>
    public List<Rachunek> Rachunki;

    /// <summary>
    /// Na etapie konfiguracji parametrów OCR.XL można wybrać domyślny rachunek, który nie będzie uwzględniany w wysyłanym pod DocuLook zapytaniu, ale jeżeli Użytkownik wyśle inny, to właśnie on wygra na etapie eksportu faktury
    /// </summary>
    public int DomyslnyRachunekRkbID;
    /// <summary>
    /// Plain int, so an unset value serialises as 0 rather than being left out.
    /// </summary>
    public int KntGIDNumer;

    /// <summary>
    /// Joins five fields with spaces for logs; a null field becomes an empty slot, so the output
    /// keeps the same number of positions.
    /// </summary>
    public override string ToString()
    {
      // Addresses and accounts are left out, so two counterparties that differ only in those print
      // the same.
      return string.Format("{0} {1} {2} {3} {4}", Akronim, Rodzaj, Eksport, PlatnikVat, FormaPlt);
    }
  }
}
