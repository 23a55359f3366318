-- Stand-in for the database procedure: the statement of an investment (w_id, its id): the investment and its
-- transactions dated from w_daf to w_dat (all when null), those left off statements aside, with the running balance.
-- @w_option varchar
-- @w_id int
-- @w_daf datetime
-- @w_dat datetime
-- @w_type varchar
SELECT i.cmi_matter AS matter, m.cma_desc AS matter_desc, i.cmi_min AS investment, c.cm_name AS invested_with, i.cmi_acct_no AS account_no,
  i.cmi_int_rate AS interest_rate, i.cmi_date_inv AS invested, i.cmi_mat_date AS matures, h.cmih_date AS date, h.cmih_tr_type AS type,
  h.cmih_details AS details, h.cmih_amount AS amount,
  (SELECT sum(x.cmih_amount) FROM Investment_History x WHERE x.cmih_matter = h.cmih_matter AND x.cmih_min = h.cmih_min
     AND ifnull(x.cmih_flag, '') <> 'X' AND (x.cmih_date < h.cmih_date OR (x.cmih_date = h.cmih_date AND x.cmih_ID <= h.cmih_ID))) AS balance
FROM Investments i JOIN Investment_History h ON h.cmih_matter = i.cmi_matter AND h.cmih_min = i.cmi_min
LEFT JOIN Matter m ON m.cma_matter = i.cmi_matter LEFT JOIN Client c ON c.cm_client_no = i.cmi_person
WHERE i.cmi_id = @w_id AND ifnull(h.cmih_flag, '') <> 'X'
  AND (@w_daf IS NULL OR h.cmih_date >= @w_daf) AND (@w_dat IS NULL OR h.cmih_date <= @w_dat)
ORDER BY h.cmih_date, h.cmih_ID;
