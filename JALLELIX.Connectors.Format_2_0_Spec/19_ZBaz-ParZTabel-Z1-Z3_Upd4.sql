-- Global reports of the connector "Format 2.0 Spec": R1 sales (R1_SPRZEDAZ), R2 active shops (R2_AKTYWNE_SKLEPY) and
-- R3 sales tasks (R3_ZADANIA_SPRZEDAZOWE). One batch: the connector runs it once per report kind, after rewriting the
-- DECLARE lines below from its settings and extending "WHERE mag.IdFirmy = @pIdFirmy" with the selected warehouses.
-- The script reports the current database, as its row of JALLELIX_RAPORT_KONFIG (of the type @RaportDlaTypuBazy) describes it.
-- Each report (its code R1/R2/R3, period, producer and threshold) is a row of JALLELIX_RAPORT_KONFIG_RAPORT; the sales tasks
-- of R3 are the rows of JALLELIX_ZADANIE_SPRZEDAZOWE. Sales are the document lines less their corrected part (...Bylo).
-- @TrybRaportu 'AGREGAT' gives the rows summed over the databases (here the one: LiczbaBaz 1, ListaBaz its name),
-- 'PER_BAZA' the rows of each database, with ConfigDbName and the database's columns.
DECLARE @TrybRaportu VARCHAR(20) = 'AGREGAT';
DECLARE @RaportDlaTypuBazy VARCHAR(20) = 'Mag';
DECLARE @CzyPokazacRaportyKontrolne BIT = 0;
DECLARE @CzyPokazacWynikiRaportow BIT = 1;
DECLARE @CzyPokazacLogTechniczny BIT = 0;
DECLARE @DebugSql BIT = 0;
DECLARE @TestOnlyDatabase SYSNAME = NULL;

DECLARE @ConfigId INT = (SELECT TOP 1 ConfigId FROM JALLELIX_RAPORT_KONFIG
    WHERE DatabaseName = DB_NAME() AND BazaTyp = @RaportDlaTypuBazy AND (@TestOnlyDatabase IS NULL OR DatabaseName = @TestOnlyDatabase)
    ORDER BY ConfigId);
DECLARE @pIdFirmy INT = (SELECT IdFirmy FROM JALLELIX_RAPORT_KONFIG WHERE ConfigId = @ConfigId);

DECLARE @Sql NVARCHAR(MAX) = N'
SELECT r.ConfigReportId, r.ReportCode, r.Kod, r.Opis, r.FormatCode, r.ProducerScopeType, r.ProducerScopeCode, r.ProducerScopeName,
    dh.DataSprzedazy AS DataRaportu, a.Producent, a.Nazwa AS Produkt, a.Indeks_katalogowy AS NrKatalogowy, a.KodKreskowy, k.NAZWA AS Odbiorca,
    1 AS LiczbaBaz, DB_NAME() AS ListaBaz, SUM(p.Ilosc - isnull(p.IloscBylo, 0)) AS Ilosc,
    SUM(p.WartoscNetto - isnull(p.WartoscNettoBylo, 0)) AS WartoscNetto,
    SUM((p.Ilosc - isnull(p.IloscBylo, 0)) * isnull(p.CenaZakupuNetto, 0)) AS WartoscZakupuNetto,
    SUM(p.WartoscNetto - isnull(p.WartoscNettoBylo, 0) - (p.Ilosc - isnull(p.IloscBylo, 0)) * isnull(p.CenaZakupuNetto, 0)) AS ZyskNetto
FROM DOKUMENT_HANDLOWY dh
JOIN MAGAZYN mag ON mag.IdMagazynu = dh.IdMagazynu
JOIN POZYCJA_DOKUMENTU p ON p.IdDokumentuHandlowego = dh.IdDokumentuHandlowego
JOIN ARTYKUL a ON a.IdArtykulu = p.IdArtykulu
JOIN JALLELIX_RAPORT_KONFIG_RAPORT r ON r.ReportCode = ''R1'' AND r.ProducerScopeCode = a.Producent AND dh.DataSprzedazy BETWEEN r.DataOd AND r.DataDo
LEFT JOIN KONTRAHENT k ON k.ID_KONTRAHENTA = dh.IdKontrahenta
WHERE mag.IdFirmy = @pIdFirmy AND @TrybRaportu = ''AGREGAT'' AND @CzyPokazacWynikiRaportow = 1
GROUP BY r.ConfigReportId, r.ReportCode, r.Kod, r.Opis, r.FormatCode, r.ProducerScopeType, r.ProducerScopeCode, r.ProducerScopeName,
    dh.DataSprzedazy, a.Producent, a.Nazwa, a.Indeks_katalogowy, a.KodKreskowy, k.ID_KONTRAHENTA, k.NAZWA
ORDER BY r.ConfigReportId, dh.DataSprzedazy, a.Nazwa, k.NAZWA;

SELECT DB_NAME() AS ConfigDbName, c.ConfigId, r.ConfigReportId, r.ReportCode, r.Kod, r.Opis, c.DatabaseName, c.BazaTyp, c.SuffixNum, c.Nip,
    f.Nazwa AS CompanyName, r.FormatCode, r.ProducerScopeType, r.ProducerScopeCode, r.ProducerScopeName,
    dh.DataSprzedazy AS DataRaportu, a.Producent, a.Nazwa AS Produkt, a.Indeks_katalogowy AS NrKatalogowy, a.KodKreskowy, k.NAZWA AS Odbiorca,
    SUM(p.Ilosc - isnull(p.IloscBylo, 0)) AS Ilosc, SUM(p.WartoscNetto - isnull(p.WartoscNettoBylo, 0)) AS WartoscNetto,
    SUM((p.Ilosc - isnull(p.IloscBylo, 0)) * isnull(p.CenaZakupuNetto, 0)) AS WartoscZakupuNetto,
    SUM(p.WartoscNetto - isnull(p.WartoscNettoBylo, 0) - (p.Ilosc - isnull(p.IloscBylo, 0)) * isnull(p.CenaZakupuNetto, 0)) AS ZyskNetto
FROM DOKUMENT_HANDLOWY dh
JOIN MAGAZYN mag ON mag.IdMagazynu = dh.IdMagazynu
JOIN FIRMA f ON f.IdFirmy = mag.IdFirmy
JOIN JALLELIX_RAPORT_KONFIG c ON c.ConfigId = @ConfigId
JOIN POZYCJA_DOKUMENTU p ON p.IdDokumentuHandlowego = dh.IdDokumentuHandlowego
JOIN ARTYKUL a ON a.IdArtykulu = p.IdArtykulu
JOIN JALLELIX_RAPORT_KONFIG_RAPORT r ON r.ReportCode = ''R1'' AND r.ProducerScopeCode = a.Producent AND dh.DataSprzedazy BETWEEN r.DataOd AND r.DataDo
LEFT JOIN KONTRAHENT k ON k.ID_KONTRAHENTA = dh.IdKontrahenta
WHERE mag.IdFirmy = @pIdFirmy AND @TrybRaportu = ''PER_BAZA'' AND @CzyPokazacWynikiRaportow = 1
GROUP BY c.ConfigId, r.ConfigReportId, r.ReportCode, r.Kod, r.Opis, c.DatabaseName, c.BazaTyp, c.SuffixNum, c.Nip, f.Nazwa, r.FormatCode,
    r.ProducerScopeType, r.ProducerScopeCode, r.ProducerScopeName,
    dh.DataSprzedazy, a.Producent, a.Nazwa, a.Indeks_katalogowy, a.KodKreskowy, k.ID_KONTRAHENTA, k.NAZWA
ORDER BY r.ConfigReportId, dh.DataSprzedazy, a.Nazwa, k.NAZWA;

SELECT r.ConfigReportId, r.ReportCode, r.Kod, r.Opis, r.FormatCode, r.ProducerScopeType, r.ProducerScopeCode, r.ProducerScopeName,
    r.DataOd, r.DataDo, DATEDIFF(DAY, r.DataOd, r.DataDo) + 1 AS LiczbaDni, r.ProgMinimalnyNetto, k.NAZWA AS Sklep,
    1 AS LiczbaBaz, DB_NAME() AS ListaBaz, SUM(p.WartoscNetto - isnull(p.WartoscNettoBylo, 0)) AS WartoscNettoOkres,
    SUM(p.Ilosc - isnull(p.IloscBylo, 0)) AS IloscOkres,
    CASE WHEN SUM(p.WartoscNetto - isnull(p.WartoscNettoBylo, 0)) >= r.ProgMinimalnyNetto THEN 1 ELSE 0 END AS CzyAktywny
FROM DOKUMENT_HANDLOWY dh
JOIN MAGAZYN mag ON mag.IdMagazynu = dh.IdMagazynu
JOIN POZYCJA_DOKUMENTU p ON p.IdDokumentuHandlowego = dh.IdDokumentuHandlowego
JOIN ARTYKUL a ON a.IdArtykulu = p.IdArtykulu
JOIN JALLELIX_RAPORT_KONFIG_RAPORT r ON r.ReportCode = ''R2'' AND r.ProducerScopeCode = a.Producent AND dh.DataSprzedazy BETWEEN r.DataOd AND r.DataDo
LEFT JOIN KONTRAHENT k ON k.ID_KONTRAHENTA = dh.IdKontrahenta
WHERE mag.IdFirmy = @pIdFirmy AND @TrybRaportu = ''AGREGAT'' AND @CzyPokazacWynikiRaportow = 1
GROUP BY r.ConfigReportId, r.ReportCode, r.Kod, r.Opis, r.FormatCode, r.ProducerScopeType, r.ProducerScopeCode, r.ProducerScopeName,
    r.DataOd, r.DataDo, r.ProgMinimalnyNetto, k.ID_KONTRAHENTA, k.NAZWA
ORDER BY r.ConfigReportId, k.NAZWA;

SELECT DB_NAME() AS ConfigDbName, c.ConfigId, r.ConfigReportId, r.ReportCode, r.Kod, r.Opis, c.DatabaseName, c.BazaTyp, c.SuffixNum, c.Nip,
    f.Nazwa AS CompanyName, r.FormatCode, r.ProducerScopeType, r.ProducerScopeCode, r.ProducerScopeName,
    r.DataOd, r.DataDo, DATEDIFF(DAY, r.DataOd, r.DataDo) + 1 AS LiczbaDni, r.ProgMinimalnyNetto, k.NAZWA AS Sklep,
    SUM(p.WartoscNetto - isnull(p.WartoscNettoBylo, 0)) AS WartoscNettoOkres, SUM(p.Ilosc - isnull(p.IloscBylo, 0)) AS IloscOkres,
    CASE WHEN SUM(p.WartoscNetto - isnull(p.WartoscNettoBylo, 0)) >= r.ProgMinimalnyNetto THEN 1 ELSE 0 END AS CzyAktywny
FROM DOKUMENT_HANDLOWY dh
JOIN MAGAZYN mag ON mag.IdMagazynu = dh.IdMagazynu
JOIN FIRMA f ON f.IdFirmy = mag.IdFirmy
JOIN JALLELIX_RAPORT_KONFIG c ON c.ConfigId = @ConfigId
JOIN POZYCJA_DOKUMENTU p ON p.IdDokumentuHandlowego = dh.IdDokumentuHandlowego
JOIN ARTYKUL a ON a.IdArtykulu = p.IdArtykulu
JOIN JALLELIX_RAPORT_KONFIG_RAPORT r ON r.ReportCode = ''R2'' AND r.ProducerScopeCode = a.Producent AND dh.DataSprzedazy BETWEEN r.DataOd AND r.DataDo
LEFT JOIN KONTRAHENT k ON k.ID_KONTRAHENTA = dh.IdKontrahenta
WHERE mag.IdFirmy = @pIdFirmy AND @TrybRaportu = ''PER_BAZA'' AND @CzyPokazacWynikiRaportow = 1
GROUP BY c.ConfigId, r.ConfigReportId, r.ReportCode, r.Kod, r.Opis, c.DatabaseName, c.BazaTyp, c.SuffixNum, c.Nip, f.Nazwa, r.FormatCode,
    r.ProducerScopeType, r.ProducerScopeCode, r.ProducerScopeName, r.DataOd, r.DataDo, r.ProgMinimalnyNetto, k.ID_KONTRAHENTA, k.NAZWA
ORDER BY r.ConfigReportId, k.NAZWA;

SELECT r.ConfigReportId, r.ReportCode, r.Kod, r.Opis, r.FormatCode, r.ProducerScopeType, r.ProducerScopeCode, r.ProducerScopeName,
    z.IdZadania, z.NazwaZadania, MAX(dh.DataSprzedazy) AS DataSprzedazy, k.NAZWA AS Sklep, 1 AS LiczbaBaz, DB_NAME() AS ListaBaz,
    SUM(CASE WHEN SUM(p.Ilosc - isnull(p.IloscBylo, 0)) >= z.MinimalnaLiczbaOpakowan THEN 1 ELSE 0 END) OVER (PARTITION BY z.IdZadania) AS LiczbaSklepowSpelniajacychWarunek,
    SUM(p.Ilosc - isnull(p.IloscBylo, 0)) AS IloscOpakowan,
    SUM(SUM(p.Ilosc - isnull(p.IloscBylo, 0))) OVER (PARTITION BY z.IdZadania) AS IloscOpakowanRazem, z.MinimalnaLiczbaOpakowan,
    CASE WHEN SUM(p.Ilosc - isnull(p.IloscBylo, 0)) >= z.MinimalnaLiczbaOpakowan THEN 1 ELSE 0 END AS CzyZrealizowano
FROM DOKUMENT_HANDLOWY dh
JOIN MAGAZYN mag ON mag.IdMagazynu = dh.IdMagazynu
JOIN POZYCJA_DOKUMENTU p ON p.IdDokumentuHandlowego = dh.IdDokumentuHandlowego
JOIN JALLELIX_ZADANIE_SPRZEDAZOWE z ON z.IdArtykulu = p.IdArtykulu
JOIN JALLELIX_RAPORT_KONFIG_RAPORT r ON r.ConfigReportId = z.ConfigReportId AND dh.DataSprzedazy BETWEEN r.DataOd AND r.DataDo
LEFT JOIN KONTRAHENT k ON k.ID_KONTRAHENTA = dh.IdKontrahenta
WHERE mag.IdFirmy = @pIdFirmy AND @TrybRaportu = ''AGREGAT'' AND @CzyPokazacWynikiRaportow = 1
GROUP BY r.ConfigReportId, r.ReportCode, r.Kod, r.Opis, r.FormatCode, r.ProducerScopeType, r.ProducerScopeCode, r.ProducerScopeName,
    z.IdZadania, z.NazwaZadania, z.MinimalnaLiczbaOpakowan, k.ID_KONTRAHENTA, k.NAZWA
ORDER BY z.IdZadania, k.NAZWA;

SELECT DB_NAME() AS ConfigDbName, c.ConfigId, r.ConfigReportId, r.ReportCode, r.Kod, r.Opis, c.DatabaseName, c.BazaTyp, c.SuffixNum, c.Nip,
    f.Nazwa AS CompanyName, r.FormatCode, r.ProducerScopeType, r.ProducerScopeCode, r.ProducerScopeName,
    z.IdZadania, z.NazwaZadania, MAX(dh.DataSprzedazy) AS DataSprzedazy, k.NAZWA AS Sklep,
    SUM(CASE WHEN SUM(p.Ilosc - isnull(p.IloscBylo, 0)) >= z.MinimalnaLiczbaOpakowan THEN 1 ELSE 0 END) OVER (PARTITION BY z.IdZadania) AS LiczbaSklepowSpelniajacychWarunek,
    SUM(p.Ilosc - isnull(p.IloscBylo, 0)) AS IloscOpakowan,
    SUM(SUM(p.Ilosc - isnull(p.IloscBylo, 0))) OVER (PARTITION BY z.IdZadania) AS IloscOpakowanRazem, z.MinimalnaLiczbaOpakowan,
    CASE WHEN SUM(p.Ilosc - isnull(p.IloscBylo, 0)) >= z.MinimalnaLiczbaOpakowan THEN 1 ELSE 0 END AS CzyZrealizowano
FROM DOKUMENT_HANDLOWY dh
JOIN MAGAZYN mag ON mag.IdMagazynu = dh.IdMagazynu
JOIN FIRMA f ON f.IdFirmy = mag.IdFirmy
JOIN JALLELIX_RAPORT_KONFIG c ON c.ConfigId = @ConfigId
JOIN POZYCJA_DOKUMENTU p ON p.IdDokumentuHandlowego = dh.IdDokumentuHandlowego
JOIN JALLELIX_ZADANIE_SPRZEDAZOWE z ON z.IdArtykulu = p.IdArtykulu
JOIN JALLELIX_RAPORT_KONFIG_RAPORT r ON r.ConfigReportId = z.ConfigReportId AND dh.DataSprzedazy BETWEEN r.DataOd AND r.DataDo
LEFT JOIN KONTRAHENT k ON k.ID_KONTRAHENTA = dh.IdKontrahenta
WHERE mag.IdFirmy = @pIdFirmy AND @TrybRaportu = ''PER_BAZA'' AND @CzyPokazacWynikiRaportow = 1
GROUP BY c.ConfigId, r.ConfigReportId, r.ReportCode, r.Kod, r.Opis, c.DatabaseName, c.BazaTyp, c.SuffixNum, c.Nip, f.Nazwa, r.FormatCode,
    r.ProducerScopeType, r.ProducerScopeCode, r.ProducerScopeName, z.IdZadania, z.NazwaZadania, z.MinimalnaLiczbaOpakowan, k.ID_KONTRAHENTA, k.NAZWA
ORDER BY z.IdZadania, k.NAZWA;
';

-- Control report: the reports of the configuration that this run covers.
SELECT @ConfigId AS ConfigId, r.ConfigReportId, r.ReportCode, r.Kod, r.Opis, r.ProducerScopeCode, r.DataOd, r.DataDo
FROM JALLELIX_RAPORT_KONFIG_RAPORT r
WHERE @CzyPokazacRaportyKontrolne = 1
ORDER BY r.ConfigReportId;

-- Technical log: what the run was started with.
SELECT DB_NAME() AS BazaDanych, @ConfigId AS ConfigId, @pIdFirmy AS IdFirmy, @TrybRaportu AS TrybRaportu, @RaportDlaTypuBazy AS RaportDlaTypuBazy
WHERE @CzyPokazacLogTechniczny = 1;

SELECT @Sql AS DebugSql WHERE @DebugSql = 1;

EXEC sp_executesql @Sql, N'@pIdFirmy INT, @ConfigId INT, @TrybRaportu VARCHAR(20), @CzyPokazacWynikiRaportow BIT',
    @pIdFirmy = @pIdFirmy, @ConfigId = @ConfigId, @TrybRaportu = @TrybRaportu, @CzyPokazacWynikiRaportow = @CzyPokazacWynikiRaportow;
