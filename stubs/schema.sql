-- The ERP's database as far as the runnable jobs read it, for the cdn_tool stand-in (SQLite).
-- Konfiguracja holds the ERP's settings by number: 9853 whether unrecognised products are added,
-- 9854 the product group they are added to.
CREATE TABLE Konfiguracja (Z_Numer INTEGER PRIMARY KEY, Z_Wartosc TEXT);
