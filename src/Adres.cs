using System.Runtime.InteropServices;

namespace OCRXL
{
  /// <summary>
  /// Hidden from COM; every field is a string with a length limit in its comment, and nothing here
  /// enforces or trims those limits.
  /// </summary>
  [ComVisible(false)]
  public class Adres
  {
    /// <summary>
    /// String (1), pole dostarczane przez DocuLook
    /// </summary>
    public string Status;
    /// <summary>
    /// String (255), pole dostarczane przez DocuLook
    /// </summary>
    public string Nazwa1;
    /// <summary>
    /// String (255), pole dostarczane przez DocuLook
    /// </summary>
    public string Nazwa2;
    /// <summary>
    /// String (255), pole dostarczane przez DocuLook
    /// </summary>
    public string Nazwa3;
    /// <summary>
    /// String (20), pole dostarczane przez DocuLook
    /// </summary>
    public string Kraj;
    /// <summary>
    /// String (20), pole dostarczane przez DocuLook
    /// </summary>
    public string Wojewodztwo;
    /// <summary>
    /// String (255), pole dostarczane przez DocuLook
    /// </summary>
    public string Ulica;
    /// <summary>
    /// String (32), pole dostarczane przez DocuLook
    /// </summary>
    public string NrDomu;
    /// <summary>
    /// String (32), pole dostarczane przez DocuLook
    /// </summary>
    public string NrLokalu;
    /// <summary>
    /// String (255), pole dostarczane przez DocuLook
    /// </summary>
    public string Miasto;
    /// <summary>
    /// String (32), pole dostarczane przez DocuLook
    /// </summary>
    public string KodPoczt;
    /// <summary>
    /// String (255), pole dostarczane przez DocuLook
    /// </summary>
    public string Poczta;
    /// <summary>
    /// String (20), pole dostarczane przez DocuLook
    /// </summary>
    public string NIP;
    /// <summary>
    /// String (20), pole dostarczane przez DocuLook
    /// </summary>
    public string REGON;
    /// <summary>
    /// String (32), pole dostarczane przez DocuLook
    /// </summary>
    public string Pesel;
    /// <summary>
    /// String (255), pole dostarczane przez DocuLook
    /// </summary>
    public string Tel1;
    /// <summary>
    /// String (255), pole dostarczane przez DocuLook
    /// </summary>
    public string Tel2;
    /// <summary>
    /// String (255), pole dostarczane przez DocuLook
    /// </summary>
    public string Fax;
    /// <summary>
    /// String (255), pole dostarczane przez DocuLook
    /// </summary>
    public string Url;
    /// <summary>
    /// String (255), pole dostarczane przez DocuLook
    /// </summary>
    public string EMail;

    /// <summary>
    /// Used for logs only. It shows status, the three name lines, country and street, but leaves
    /// out the tax numbers and contact fields.
    /// </summary>
    public override string ToString()
    {
      // Null parts print as empty, so a mostly empty address still yields five separating spaces.
      return string.Format("{0} {1} {2} {3} {4} {5}", Status, Nazwa1, Nazwa2, Nazwa3, Kraj, Ulica);
    }
  }
}
