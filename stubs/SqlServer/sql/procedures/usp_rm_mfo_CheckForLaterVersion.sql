-- Stand-in for the database procedure: whether a later version of folio p_folio_no exists (a folio of the same
-- original with a higher version number), as a bit.
-- @p_folio_no int
CREATE TEMP TABLE IF NOT EXISTS later_version (found bit);
DELETE FROM later_version;
INSERT INTO later_version
SELECT EXISTS (SELECT 1 FROM Matter_Folios f JOIN Matter_Folios l
  ON l.mfo_ver_no > f.mfo_ver_no
  AND CASE WHEN l.mfo_orig_fol_no > 0 THEN l.mfo_orig_fol_no ELSE l.Folio_No END = CASE WHEN f.mfo_orig_fol_no > 0 THEN f.mfo_orig_fol_no ELSE f.Folio_No END
  WHERE f.Folio_No = @p_folio_no);
SELECT found FROM later_version;
