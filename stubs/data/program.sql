-- Sample program database of the stand-in: agendas, users (passwords as TranslatePassword gives them) and rights.
CREATE TABLE agendy (ext TEXT PRIMARY KEY, nazev TEXT, db_nazev TEXT, ic TEXT, pravo INTEGER, demo BOOLEAN, poznamka TEXT);
INSERT INTO agendy VALUES
  ('dem', 'Demo agenda', 'DEMO', '11111111', 1, 1, 'Ukázková data'),
  ('fir', 'Firma s.r.o.', 'FIRMA', '12345678', 1, 0, 'Hlavní agenda');
CREATE TABLE uzivatele (id INTEGER PRIMARY KEY, kod TEXT, jmeno TEXT, cele_jmeno TEXT, typ TEXT, heslo TEXT);
-- password: heslo
INSERT INTO uzivatele VALUES (1, 'ADM', 'admin', 'Jan Novák', 'Administrátor', 'ec967b461830cd92');
CREATE TABLE prava (uzivatel INTEGER, typ_seznamu TEXT, nazev TEXT);
INSERT INTO prava VALUES (1, 'Adresar', 'Čtení'), (1, 'Adresar', 'Zápis'), (1, 'Dokumenty', 'Čtení');
