-- Stand-in for the database procedure: saves a matter's closing and archive fields (close date, archive
-- number, location and its reference, review and destroy dates, missing flag); error 50000 when the matter
-- does not exist.
-- @w_login_user varchar
-- @w_cma_matter int
-- @w_date_cl datetime
-- @w_arch_no varchar
-- @w_location varchar
-- @w_review_date varchar
-- @w_destroy_date datetime
-- @w_destroy_date_actual datetime
-- @w_missing varchar
-- @w_location_ref varchar
SELECT 'Matter ' || @w_cma_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @w_cma_matter);
UPDATE Matter SET cma_date_cl = @w_date_cl, cma_arch_no = @w_arch_no, cma_location = @w_location, cma_review_date = @w_review_date,
  cma_destroy_date = @w_destroy_date, cma_destroy_date_actual = @w_destroy_date_actual, cma_missing = @w_missing,
  cma_ext_desc = @w_location_ref, cma_act_user = @w_login_user, cma_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
WHERE cma_matter = @w_cma_matter;
