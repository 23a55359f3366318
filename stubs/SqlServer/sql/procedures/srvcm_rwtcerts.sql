-- Stand-in for the database procedure: the withholding tax certificates of the clients in p_client_list (comma
-- separated) between two dates (FormsDataSet.FormData): one row a client's trust investment that received interest
-- (history type IR) or had tax withheld (RW, negative), with the client's name, address and tax number.
-- @p_client_list varchar
-- @p_date_from datetime
-- @p_date_to datetime
SELECT c.cm_client_no, c.cm_name, c.cm_tax_file_no, c.cm_rstreet_name1, c.cm_rstreet_name2, c.cm_rsuburb, c.cm_rstate, c.cm_rpost_code,
  h.cmih_matter AS cma_matter, h.cmih_min AS cmi_min, @p_date_from AS date_from, @p_date_to AS date_to,
  sum(CASE WHEN h.cmih_tr_type = 'IR' THEN h.cmih_amount ELSE 0 END) AS interest, sum(CASE WHEN h.cmih_tr_type = 'RW' THEN -h.cmih_amount ELSE 0 END) AS rwt
FROM Investment_History h JOIN Matter m ON m.cma_matter = h.cmih_matter JOIN Client c ON c.cm_client_no = m.cma_client
WHERE h.cmih_tr_type IN ('IR', 'RW') AND ifnull(h.cmih_flag, '') <> 'X' AND h.cmih_date BETWEEN @p_date_from AND @p_date_to
  AND dbo.fn_lookup(c.cm_client_no, replace(@p_client_list, ' ', ''), ',') > 0
GROUP BY c.cm_client_no, h.cmih_matter, h.cmih_min ORDER BY c.cm_client_no, h.cmih_matter, h.cmih_min;
