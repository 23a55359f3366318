-- Stand-in for the database procedure: one folio of the register, whoever asks; no row for an unknown folio
-- (FoliosDataSet.Folios).
-- @p_Folio_No int
SELECT f.* FROM vw_Folios f
WHERE f.Folio_No = @p_Folio_No
ORDER BY f.mfo_date_crt DESC, f.Folio_No DESC;
