-- Stand-in for the database procedure: how many versions the folio with original p_mfo_orig_fol_no has, the
-- original included.
-- @p_mfo_orig_fol_no int
SELECT count(*) FROM Matter_Folios WHERE Folio_No = @p_mfo_orig_fol_no OR mfo_orig_fol_no = @p_mfo_orig_fol_no;
