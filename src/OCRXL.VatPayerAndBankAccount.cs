/*
 * Two private helpers of the OCRXL partial class work through ExecSQL_String queries and the
 * native _wnetrzeAPI entry point. OznaczCzynnegoPodatnikaVat runs its insert only when a lookup
 * keyed by object number and current process id returns zero. DodajRachunekBankowy marshals an
 * account structure to unmanaged memory, calls the API and returns an Id taken either from the API
 * result or from a follow-up query.
 */
using cdn_api;
using Comarch.OCR.Model;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace OCRXL
{
	public partial class OCRXL : IOCRXL
	{
		private void OznaczCzynnegoPodatnikaVat(int objectNumber, string text)
		{
			int processId = Process.GetCurrentProcess().Id;
			ExecSQL_String(string.Format("{888D19A2-2D0E-4011-8F1E-0DFE0D1FE264}", objectNumber, processId), out string countText, 0);
			// TryParse leaves count at 0 on a null or non-numeric reply, so a failed lookup also
			// leads to the insert.
			int.TryParse(countText, out int count);
			if (count == 0)
			{
				ExecSQL_String(string.Format("{0F1D7FF9-D8D7-46C0-960E-97A6E325C9C6}", objectNumber, _czyPSQL ? "Â" : "¿"), out string value, 0);
				string[] parts = (value ?? "").Split(';');
				// Resizing to three pads short replies with nulls, which TryParse turns into 0;
				// for example "5;7" gives first=5, second=7, third=0.
				Array.Resize(ref parts, 3);
				int.TryParse(parts[0], out int first);
				int.TryParse(parts[1], out int second);
				int.TryParse(parts[2], out int third);
				ExecSQL_String(string.Format("{5357208F-9AFA-4A7E-8E47-395068490636}", new object[13]
				{
					first,
					second,
					objectNumber,
					third,
					text?.Replace("'", "''"),
					processId,
					1,
					_czyPSQL ? "Â" : "¿",
					_czyPSQL ? "Â" : "",
					_czyPSQL ? "Â" : "",
					_czyPSQL ? "Â" : "",
					_czyPSQL ? "Â" : "",
					_czyPSQL ? "Â" : ""
				}), out value, 0);
			}
		}

		private int DodajRachunekBankowy(RecognizedElements elements, int objectNumber)
		{
			int reference = 0;
			XLNowyRachunekInfo_20220 accountInfo = new XLNowyRachunekInfo_20220();
			accountInfo.Wersja = cdn_api.cdn_api.XL_APIVER;
			accountInfo.Tryb = 2;
			accountInfo.NrRachunku = elements.BankAccountNumber;
			accountInfo.ObiTyp = 32;
			accountInfo.ObiNumer = objectNumber;
			accountInfo.Domyslny = 0;
			if (string.IsNullOrEmpty(elements.Currency))
			{
				accountInfo.Waluta = DomyslnaWaluta;
			}
			else
			{
				accountInfo.Waluta = elements.Currency;
			}
			IntPtr infoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(accountInfo));
			IntPtr cookie = Marshal.AllocHGlobal(0);
			Marshal.StructureToPtr(accountInfo, infoPtr, fDeleteOld: false);
			// Status stays -1 when no API delegate is loaded, which falls through to
			// ObsluzBladAPI.
			int status = -1;
			if (_wnetrzeAPI != null)
			{
				status = _wnetrzeAPI(_adresERP, FunkcjeAPI.NowyRachunek, infoPtr, cookie, ref reference);
			}
			// Reading the structure back picks up the Id the API call wrote into unmanaged memory.
			Marshal.PtrToStructure(infoPtr, accountInfo);
			Marshal.FreeHGlobal(infoPtr);
			Marshal.FreeHGlobal(cookie);
			if (status == 0)
			{
				ObsluzBlad(2, Tlumacz("{54DAA4C6-CD3B-489F-9864-B8E3DCFA001F}"), "");
				return accountInfo.Id;
			}
			if (status == 9)
			{
				// For status 9 the Id comes from a query over account number, object number and
				// object type instead.
				ExecSQL_String(string.Format("{F990C137-16D0-4AE1-80EB-370B59ABD571}", accountInfo.NrRachunku?.Replace("'", "''"), accountInfo.ObiNumer, accountInfo.ObiTyp, _czyPSQL ? "" : "¿", _czyPSQL ? "Â" : ""), out string idText, 0);
				// A failed parse sets Id to 0, which is then returned.
				int.TryParse(idText, out accountInfo.Id);
				return accountInfo.Id;
			}
			ObsluzBladAPI(3, status, FunkcjeAPI.NowyRachunek, "");
			return accountInfo.Id;
		}
	}
}
