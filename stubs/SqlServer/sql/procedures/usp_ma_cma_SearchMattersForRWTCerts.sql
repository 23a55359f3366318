-- Stand-in for the database procedure: the matters whose trust investments received interest (history type IR) or
-- had tax withheld (RW, negative) between two dates (RWTCertDataSet.RWTCertificates): one row a matter, with its client
-- and the interest and tax (at most p_max_records; 0 no limit).
-- @p_date_from datetime
-- @p_date_to datetime
-- @p_max_records int = 0
SELECT m.cma_matter, m.cma_desc, m.cma_client, c.cm_name, c.cm_tax_file_no,
  sum(CASE WHEN h.cmih_tr_type = 'IR' THEN h.cmih_amount ELSE 0 END) AS interest, sum(CASE WHEN h.cmih_tr_type = 'RW' THEN -h.cmih_amount ELSE 0 END) AS rwt
FROM Investment_History h JOIN Matter m ON m.cma_matter = h.cmih_matter LEFT JOIN Client c ON c.cm_client_no = m.cma_client
WHERE h.cmih_tr_type IN ('IR', 'RW') AND ifnull(h.cmih_flag, '') <> 'X' AND h.cmih_date BETWEEN @p_date_from AND @p_date_to
GROUP BY m.cma_matter ORDER BY m.cma_matter
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;
