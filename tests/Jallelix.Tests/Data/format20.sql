INSERT INTO FIRMA (IdFirmy, Nazwa) VALUES (1, 'Firma');
INSERT INTO MAGAZYN (IdMagazynu, IdFirmy, Symbol, Nazwa) VALUES (1, 1, 'MAG1', 'Magazyn główny'), (2, 1, 'MAG2', 'Magazyn drugi');
INSERT INTO ARTYKUL (IdArtykulu, Nazwa, Indeks_katalogowy, KodKreskowy, Producent) VALUES (501, 'Kawa', 'K-501', '5900000000017', 'ACME'), (502, 'Herbata', 'H-502', '', 'OTHER');
INSERT INTO KONTRAHENT (ID_KONTRAHENTA, ID_FIRMY, NAZWA) VALUES (1005, 1, 'Sklep Jan'), (1006, 1, 'Sklep Ola');
INSERT INTO JALLELIX_RAPORT_KONFIG (ConfigId, DatabaseName, BazaTyp, SuffixNum, IdFirmy, Nip) VALUES (1, 'ERP', 'Mag', 1, 1, '1234563218');
INSERT INTO JALLELIX_RAPORT_KONFIG_RAPORT (ConfigReportId, ReportCode, Kod, Opis, FormatCode, ProducerScopeType, ProducerScopeCode, ProducerScopeName, DataOd, DataDo, ProgMinimalnyNetto)
  VALUES (1, 'R1', 'SPRZEDAZ', 'Sprzedaż ACME', 'F20', 'PRODUCENT', 'ACME', 'Acme S.A.', '2024-03-01', '2024-03-31', NULL),
         (2, 'R2', 'AKTYWNI', 'Aktywne sklepy', 'F20', 'PRODUCENT', 'ACME', 'Acme S.A.', '2024-03-01', '2024-03-31', 25),
         (3, 'R3', 'ZADANIA', 'Zadania', 'F20', 'PRODUCENT', 'ACME', 'Acme S.A.', '2024-03-01', '2024-03-31', NULL);
INSERT INTO JALLELIX_ZADANIE_SPRZEDAZOWE (IdZadania, ConfigReportId, NazwaZadania, IdArtykulu, MinimalnaLiczbaOpakowan) VALUES (7, 3, 'Kawa 5 opakowań', 501, 5);
INSERT INTO DOKUMENT_HANDLOWY (IdDokumentuHandlowego, IdMagazynu, IdKontrahenta, SygnaturaDokumentu, DataWystawienia, DataSprzedazy)
  VALUES (1, 1, 1005, 'FV', '2024-03-05', '2024-03-05'), (2, 2, 1006, 'FV', '2024-03-05', '2024-03-05'),
         (3, 1, 1005, 'FVk', '2024-03-10', '2024-03-10'), (4, 1, 1005, 'FV', '2024-04-02', '2024-04-02');
INSERT INTO POZYCJA_DOKUMENTU (IdPozycji, IdDokumentuHandlowego, IdArtykulu, CzyPozycjaKorekty, Ilosc, IloscBylo, WartoscNetto, WartoscNettoBylo, CenaZakupuNetto)
  VALUES (11, 1, 501, 0, 6, 0, 60, 0, 7), (21, 2, 501, 0, 2, 0, 20, 0, NULL), (22, 2, 502, 0, 4, 0, 20, 0, 3),
         (31, 3, 501, 1, 5, 6, 50, 60, 7), (41, 4, 501, 0, 9, 0, 90, 0, 7);
