-- Stand-in for the database procedure: the print data of one file note being entered (not yet saved), as one row:
-- the matter w_matter_no with its description and client, the author w_author with the name, the date, start time
-- and text, and its time line (w_exp_type1 with the activity's description (parameter type AC), units, scale units,
-- narrative, amount) and disbursement line (w_exp_type2 ...). Error 50000 for a matter that does not exist.
-- @w_matter_no int
-- @w_dis_start varchar
-- @w_author varchar
-- @w_date datetime
-- @w_text varchar
-- @w_exp_type1 varchar
-- @w_units1 decimal
-- @w_nar1 varchar
-- @w_amount1 decimal
-- @w_exp_type2 varchar
-- @w_units2 decimal
-- @w_nar2 varchar
-- @w_amount2 decimal
-- @w_scale_units1 decimal
SELECT 'Matter ' || @w_matter_no || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @w_matter_no);
SELECT m.cma_matter AS matter, m.cma_desc AS matter_desc, m.cma_client AS client, c.cm_name AS client_name, @w_author AS author,
  r.re_descript AS author_name, @w_date AS note_date, @w_dis_start AS start_time, @w_text AS note_text,
  @w_exp_type1 AS exp_type1, a1.Par_Descript AS exp_desc1, @w_units1 AS units1, @w_scale_units1 AS scale_units1, @w_nar1 AS nar1,
  @w_amount1 AS amount1, @w_exp_type2 AS exp_type2, a2.Par_Descript AS exp_desc2, @w_units2 AS units2, @w_nar2 AS nar2,
  @w_amount2 AS amount2, ifnull(@w_amount1, 0) + ifnull(@w_amount2, 0) AS total
FROM Matter m LEFT JOIN Client c ON c.cm_client_no = m.cma_client LEFT JOIN Resources r ON r.re_res_no = @w_author
  LEFT JOIN Parameters a1 ON a1.Par_Type = 'AC' AND a1.Par_Code = @w_exp_type1
  LEFT JOIN Parameters a2 ON a2.Par_Type = 'AC' AND a2.Par_Code = @w_exp_type2
WHERE m.cma_matter = @w_matter_no;
