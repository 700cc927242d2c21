/*
 * Declares the signatures of three unmanaged StdCall callbacks, hidden from COM, through which
 * native code calls back into managed handlers. Each one takes the caller's address as an int
 * first.
 */
using cdn_api;
using Comarch.OCR.Model;
using Comarch.OCR.Model.XML;
using Comarch.OCR.Model.XML.ZK;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Drawing.Imaging;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;

namespace OCRXL
{
  public partial class OCRXL : IOCRXL
  {
    /// <summary>
    /// Returns an int and passes the object ID by reference, so the handler can write an ID back to
    /// the caller.
    /// </summary>
    [ComVisible(false)]
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int XLCallbackAPI(
      int _ClaSelfAddr,
      FunkcjeAPI NrFunkcjiAPI,
      IntPtr _StrukturaAPIAddr,
      IntPtr _Struktura2APIAddr,
      ref int _ObiektID);

    /// <summary>
    /// Text arguments here and in the attachment callback below arrive as BSTRs and are marshalled
    /// to managed strings.
    /// </summary>
    [ComVisible(false)]
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void XLCallbackKomunikaty(
      int _ClaSelfAddr,
      int _Status,
      [MarshalAs(UnmanagedType.BStr)] string _Tresc,
      [MarshalAs(UnmanagedType.BStr)] string _GID);

    [ComVisible(false)]
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void XLCallbackZalaczniki(
      int _ClaSelfAddr,
      [MarshalAs(UnmanagedType.BStr)] string _SciezkaPliku,
      [MarshalAs(UnmanagedType.BStr)] string _NazwaPliku,
      [MarshalAs(UnmanagedType.BStr)] string _GID);
  }
}
