-- Quantity of each line of a goods-issue document still to be released, split by location kind:
-- komis 'T' is the part sourced from commission receipts (dokument_mag.rodzaj '('), komis 'N' the rest.
-- Scans already made (wydanie_wz_poz_term_skan) are taken off the kind of the location they were made on.
CREATE OR REPLACE FUNCTION mbiz.fn_entries_left_to_release_from_location_type(p_dokmag_id integer)
RETURNS TABLE (poz_id integer, komis char(1), quantity_left numeric) AS $$
    WITH lines AS (
        SELECT p.poz_id, p.ilosc,
               COALESCE((SELECT SUM(pzr.ilosc) FROM mbiz.pozycja_zrodlo pzr
                            JOIN mbiz.pozycja pz ON pz.poz_id = pzr.pz_id
                            JOIN mbiz.dokument_mag d ON d.dokmag_id = pz.dokmag_id
                          WHERE pzr.poz_id = p.poz_id AND d.rodzaj = '('), 0)
             + CASE WHEN NOT EXISTS (SELECT 1 FROM mbiz.pozycja_zrodlo z WHERE z.poz_id = p.poz_id)
                     AND EXISTS (SELECT 1 FROM mbiz.pozycja pz JOIN mbiz.dokument_mag d ON d.dokmag_id = pz.dokmag_id
                                  WHERE pz.poz_id = p.poz_id_pz AND d.rodzaj = '(')
                    THEN p.ilosc ELSE 0 END AS commission
        FROM mbiz.pozycja p
        WHERE p.dokmag_id = p_dokmag_id AND COALESCE(p.status, 'O') <> 'S'
    ), scans AS (
        SELECT s.poz_id, CASE WHEN sl.komis = 'T' THEN 'T' ELSE 'N' END AS komis, SUM(s.ilosc) AS ilosc
        FROM mbiz.wydanie_wz_poz_term_skan s
        LEFT JOIN mbiz.s_lokalizacja sl ON sl.lokalizacja_id = s.lokalizacja_id
        WHERE s.poz_id IN (SELECT l.poz_id FROM lines l)
        GROUP BY s.poz_id, CASE WHEN sl.komis = 'T' THEN 'T' ELSE 'N' END
    ), kinds AS (
        SELECT l.poz_id, 'T'::char(1) AS komis, LEAST(l.commission, l.ilosc) AS total FROM lines l
        UNION ALL
        SELECT l.poz_id, 'N'::char(1), l.ilosc - LEAST(l.commission, l.ilosc) FROM lines l
    )
    SELECT k.poz_id, k.komis, k.total - COALESCE(sc.ilosc, 0)
    FROM kinds k LEFT JOIN scans sc ON sc.poz_id = k.poz_id AND sc.komis = k.komis;
$$ LANGUAGE sql STABLE;
