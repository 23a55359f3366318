-- Stand-in for the database procedure: the file labels of the matters numbered w_matter_from to w_matter_to, of a
-- work unit (w_nof, empty: any), opened between w_date_from and w_date_to (FormsDataSet.FormData): one row a matter -
-- number, description, client, lawyer, work unit, date opened - with the file part w_part_no and label type w_type.
-- @w_matter_from int
-- @w_matter_to int
-- @w_nof varchar
-- @w_date_from datetime
-- @w_date_to datetime
-- @w_part_no int
-- @w_login_user varchar
-- @w_type varchar
SELECT v.cma_matter, v.cma_desc, v.cma_client, v.wt_client_name, v.cma_ppl, v.wt_ppl_desc, v.cma_office, v.cma_date_op, @w_part_no AS part_no, @w_type AS label_type
FROM VMatter5 v
WHERE v.cma_matter BETWEEN @w_matter_from AND @w_matter_to AND (ifnull(@w_nof, '') = '' OR v.cma_office = @w_nof)
  AND v.cma_date_op BETWEEN @w_date_from AND @w_date_to
ORDER BY v.cma_matter;
