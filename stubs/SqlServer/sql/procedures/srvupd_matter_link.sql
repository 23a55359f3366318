-- Stand-in for the database procedure: w_action 'Unlink' takes a sub-matter from its master matter, any other
-- action links it to w_master_matter (and, given w_matter_re, renames it); returns the number of matters now
-- under the master. Error 50000 when either matter does not exist or a matter would be its own master.
-- @w_action varchar
-- @w_sub_matter int
-- @w_master_matter int
-- @w_matter_re varchar
-- @w_login_user varchar
SELECT 'Matter ' || @w_sub_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @w_sub_matter);
SELECT 'Matter ' || @w_master_matter || ' does not exist.' AS "@error"
WHERE @w_action <> 'Unlink' AND NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @w_master_matter);
SELECT 'A matter cannot be its own master.' AS "@error" WHERE @w_sub_matter = @w_master_matter;
UPDATE Matter SET cma_master = CASE WHEN @w_action = 'Unlink' THEN 0 ELSE @w_master_matter END,
  cma_desc = CASE WHEN @w_action <> 'Unlink' AND ifnull(@w_matter_re, '') <> '' THEN @w_matter_re ELSE cma_desc END,
  cma_act_user = @w_login_user, cma_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
WHERE cma_matter = @w_sub_matter;
SELECT count(*) FROM Matter WHERE cma_master = @w_master_matter;
