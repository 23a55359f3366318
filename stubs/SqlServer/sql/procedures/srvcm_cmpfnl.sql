-- Stand-in for the database procedure: the print data of the file notes (folios) in w_list (folio numbers, comma
-- separated), one row each in folio order: the folio, its matter with description and client, author with name,
-- date written, text, and its time and disbursement charges (the Cost_History lines naming the folio).
-- @w_list varchar
WITH RECURSIVE split(no, rest) AS (
  SELECT NULL, ifnull(@w_list, '') || ','
  UNION ALL SELECT trim(substr(rest, 1, instr(rest, ',') - 1)), substr(rest, instr(rest, ',') + 1) FROM split WHERE rest <> ''
)
SELECT f.Folio_No AS folio_no, f.mfo_matter AS matter, m.cma_desc AS matter_desc, m.cma_client AS client, c.cm_name AS client_name,
  f.mfo_author AS author, r.re_descript AS author_name, f.mfo_date_crt AS note_date, f.mfo_text_word7 AS note_text,
  (SELECT ifnull(sum(h.mc_units), 0) FROM Cost_History h WHERE h.mc_matter = f.mfo_matter AND h.mc_ref_no = CAST(f.Folio_No AS text) AND h.mc_tr_type = 'T') AS time_units,
  (SELECT ifnull(sum(h.mc_amount), 0) FROM Cost_History h WHERE h.mc_matter = f.mfo_matter AND h.mc_ref_no = CAST(f.Folio_No AS text) AND h.mc_tr_type = 'T') AS time_amount,
  (SELECT ifnull(sum(h.mc_amount), 0) FROM Cost_History h WHERE h.mc_matter = f.mfo_matter AND h.mc_ref_no = CAST(f.Folio_No AS text) AND h.mc_tr_type = 'D') AS disb_amount
FROM Matter_Folios f LEFT JOIN Matter m ON m.cma_matter = f.mfo_matter LEFT JOIN Client c ON c.cm_client_no = m.cma_client
  LEFT JOIN Resources r ON r.re_res_no = f.mfo_author
WHERE f.Folio_No IN (SELECT CAST(no AS integer) FROM split WHERE ifnull(no, '') <> '')
ORDER BY f.Folio_No;
