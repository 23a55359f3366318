-- Stand-in for the database procedure: the number of the latest version (highest version number) of the folio
-- with original p_mfo_orig_fol_no; no row for an unknown folio.
-- @p_mfo_orig_fol_no int
SELECT Folio_No FROM Matter_Folios WHERE Folio_No = @p_mfo_orig_fol_no OR mfo_orig_fol_no = @p_mfo_orig_fol_no
ORDER BY mfo_ver_no DESC, Folio_No DESC LIMIT 1;
