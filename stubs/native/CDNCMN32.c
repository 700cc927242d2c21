/* Stand-in for the ERP's CDNCMN32.dll: TlumaczPrzezXL would translate a text into the ERP's
 * language; here it gives the text back as it came. */
void *TlumaczPrzezXL(void *PZmienna)
{
    return PZmienna;
}
