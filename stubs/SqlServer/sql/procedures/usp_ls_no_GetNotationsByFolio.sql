-- Stand-in for the database procedure: the notations on a folio, by page.
-- @p_folio_no int
SELECT * FROM ls_Notations WHERE folio_no = @p_folio_no ORDER BY no_page_no, no_id;
