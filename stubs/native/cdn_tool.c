/* Stand-in for the ERP's cdn_tool.dll: ExecSQL_String runs one SQL statement on the SQLite database
 * file that the CDN_BAZA setting names, the same file serving as the CDN schema, and answers with
 * the first row's columns joined by ';' (0 on success, SQLite's error code otherwise). Strings come
 * and go as BSTRs: UTF-16 after a 4-byte byte count, allocated with malloc, as Mono marshals them. */
#include <sqlite3.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t znak;

/* Appends the text to the answer, a BSTR that grows with each column. */
static znak *dopisz(znak *wynik, const void *tekst, size_t bajty)
{
    uint32_t *blok = wynik ? (uint32_t *)wynik - 1 : NULL;
    size_t bylo = blok ? blok[0] : 0;
    blok = realloc(blok, sizeof(uint32_t) + bylo + bajty + sizeof(znak));
    blok[0] = (uint32_t)(bylo + bajty);
    wynik = (znak *)(blok + 1);
    memcpy((char *)wynik + bylo, tekst, bajty);
    wynik[(bylo + bajty) / sizeof(znak)] = 0;
    return wynik;
}

static int wykonaj(sqlite3 *baza, const char *plik, const znak *zapytanie, znak **wynik)
{
    sqlite3_stmt *polecenie;
    int kod = sqlite3_prepare_v2(baza, "ATTACH DATABASE ? AS CDN", -1, &polecenie, NULL);
    if (kod != SQLITE_OK)
        return kod;
    sqlite3_bind_text(polecenie, 1, plik, -1, SQLITE_STATIC);
    kod = sqlite3_step(polecenie);
    sqlite3_finalize(polecenie);
    if (kod != SQLITE_DONE)
        return kod;
    if ((kod = sqlite3_prepare16_v2(baza, zapytanie, -1, &polecenie, NULL)) != SQLITE_OK)
        return kod;
    kod = sqlite3_step(polecenie);
    for (int i = 0; kod == SQLITE_ROW && i < sqlite3_column_count(polecenie); i++)
    {
        const znak srednik = ';';
        const void *kolumna = sqlite3_column_text16(polecenie, i);
        if (i > 0)
            *wynik = dopisz(*wynik, &srednik, sizeof(znak));
        if (kolumna)
            *wynik = dopisz(*wynik, kolumna, (size_t)sqlite3_column_bytes16(polecenie, i));
    }
    sqlite3_finalize(polecenie);
    return kod == SQLITE_ROW || kod == SQLITE_DONE ? SQLITE_OK : kod;
}

int ExecSQL_String(const znak *PZapytanie, znak **PWynik, unsigned char Desc)
{
    const char *plik = getenv("CDN_BAZA");
    sqlite3 *baza = NULL;
    znak *wynik = NULL;
    int kod = SQLITE_CANTOPEN;
    (void)Desc;
    if (plik && PZapytanie && sqlite3_open_v2(plik, &baza, SQLITE_OPEN_READWRITE, NULL) == SQLITE_OK)
        kod = wykonaj(baza, plik, PZapytanie, &wynik);
    sqlite3_close(baza);
    if (kod != SQLITE_OK && wynik)
    {
        free((uint32_t *)wynik - 1);
        wynik = NULL;
    }
    *PWynik = wynik ? wynik : dopisz(NULL, "", 0);
    return kod;
}
