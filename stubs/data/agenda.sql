-- Sample agenda database of the stand-in: the years and a table with a column of every value type.
CREATE TABLE roky (poradi INTEGER, od DATE, do DATE, pravo INTEGER, nazev TEXT);
INSERT INTO roky VALUES (1, '2025-01-01', '2025-12-31', 1, 'Rok 2025'), (2, '2026-01-01', '2026-12-31', 1, 'Rok 2026');
CREATE TABLE Adresar (id INTEGER PRIMARY KEY, firma VARCHAR(50), ico BIGINT, kredit DECIMAL(12,2), aktivni BOOLEAN,
  zalozeno DATE, otevreno TIME, zmeneno DATETIME, logo BLOB);
INSERT INTO Adresar VALUES
  (1, 'Alfa s.r.o.', 12345678, 1500.5, 1, '2020-03-01', '08:00:00', '2026-01-10 09:15:00', X'0A0B'),
  (2, 'Beta a.s.', 23456789, 0, 0, '2018-06-15', '07:30:00', '2026-02-01 14:00:00', NULL),
  (3, 'Gama spol.', 34567890, 250.75, 1, '2021-11-30', '09:00:00', '2026-03-05 10:30:00', X'FF'),
  (4, 'Delta Nová', 45678901, -80, 1, '2019-01-20', '10:00:00', '2026-04-12 16:45:00', NULL),
  (5, 'Epsilon', 56789012, 999.99, 0, '2022-07-07', '06:00:00', '2026-05-20 08:00:00', NULL);
