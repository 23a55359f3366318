-- Stand-in for the database procedure: one folio.
-- @p_Folio_No int
SELECT * FROM ls_Folios WHERE folio_no = @p_Folio_No;
