-- Stand-in for the database procedure: one folio of the register, whoever asks (FoliosDataSet.Folios).
-- @p_folio_no int
SELECT f.* FROM vw_Folios f
WHERE f.Folio_No = @p_folio_no
ORDER BY f.mfo_date_crt DESC, f.Folio_No DESC;
