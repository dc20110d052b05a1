-- Sample documents database of the stand-in.
CREATE TABLE Dokumenty (id INTEGER PRIMARY KEY, nazev VARCHAR(100), obsah BLOB);
INSERT INTO Dokumenty VALUES (1, 'Smlouva.txt', CAST('Smlouva o dílo' AS BLOB)), (2, 'Faktura.txt', CAST('Faktura 2026001' AS BLOB));
