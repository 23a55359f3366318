-- Stand-in for the database procedure: the summary of the withholding tax certificates between two dates
-- (FormsDataSet.FormData): one row a client whose trust investments received interest (history type IR) or had tax
-- withheld (RW, negative), with the number of investments and the totals.
-- @p_date_from datetime
-- @p_date_to datetime
SELECT c.cm_client_no, c.cm_name, c.cm_tax_file_no, count(DISTINCT h.cmih_matter || '/' || h.cmih_min) AS investments,
  sum(CASE WHEN h.cmih_tr_type = 'IR' THEN h.cmih_amount ELSE 0 END) AS interest, sum(CASE WHEN h.cmih_tr_type = 'RW' THEN -h.cmih_amount ELSE 0 END) AS rwt
FROM Investment_History h JOIN Matter m ON m.cma_matter = h.cmih_matter JOIN Client c ON c.cm_client_no = m.cma_client
WHERE h.cmih_tr_type IN ('IR', 'RW') AND ifnull(h.cmih_flag, '') <> 'X' AND h.cmih_date BETWEEN @p_date_from AND @p_date_to
GROUP BY c.cm_client_no ORDER BY c.cm_client_no;
