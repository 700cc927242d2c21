// Stand-in for the protection runtime that the obfuscator builds into OCRXL.dll. The real one holds
// the library's hidden strings; this one holds none and decodes nothing: asking for string n fails.
using System;

namespace MMLTtiKJ4db6nbPf4U
{
    internal static class v4ooYLr6dpL80YoYaR
    {
        internal static void XKjr022qV3()
        {
        }

        internal static string gKCr5Z5vRf(int n)
        {
            throw new NotSupportedException(string.Format("Chroniony napis {0} nie jest dostępny w tej kompilacji.", n));
        }
    }
}
