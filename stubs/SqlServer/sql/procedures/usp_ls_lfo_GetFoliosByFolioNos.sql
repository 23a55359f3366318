-- Stand-in for the database procedure: the folios whose numbers are in the comma-separated list p_FolioNos.
-- @p_FolioNos varchar
SELECT * FROM ls_Folios WHERE instr(',' || ifnull(@p_FolioNos, '') || ',', ',' || folio_no || ',') > 0
ORDER BY folio_no;
