-- Stand-in for the database procedure: merges resource w_re_res_no into resource w_new_author (both must exist and
-- differ): everything of the first becomes the second's - bring-ups (tdl_officer, tdl_owner), folios (mfo_author),
-- diary entries (di_officer), matters (cma_ppl, cma_partner), costs (mc_ppl; their action date, which dates their
-- billing, kept) - the rest stamped with w_login_user and the action date; the first resource's record is deleted.
-- @w_re_res_no varchar
-- @w_new_author varchar
-- @w_login_user varchar
SELECT 'Resource ' || ifnull(@w_re_res_no, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Resources WHERE re_res_no = @w_re_res_no);
SELECT 'Resource ' || ifnull(@w_new_author, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Resources WHERE re_res_no = @w_new_author);
SELECT 'A resource cannot be combined with itself.' AS "@error" WHERE @w_re_res_no = @w_new_author;
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
UPDATE To_Do_List SET tdl_officer = CASE WHEN tdl_officer = @w_re_res_no THEN @w_new_author ELSE tdl_officer END,
  tdl_owner = CASE WHEN tdl_owner = @w_re_res_no THEN @w_new_author ELSE tdl_owner END, tdl_act_user = @w_login_user, tdl_act_date = @now
WHERE tdl_officer = @w_re_res_no OR tdl_owner = @w_re_res_no;
UPDATE Matter_Folios SET mfo_author = @w_new_author, mfo_act_user = @w_login_user, mfo_act_date = @now WHERE mfo_author = @w_re_res_no;
UPDATE Diary SET di_officer = @w_new_author, di_act_user = @w_login_user, di_act_date = @now WHERE di_officer = @w_re_res_no;
UPDATE Matter SET cma_ppl = CASE WHEN cma_ppl = @w_re_res_no THEN @w_new_author ELSE cma_ppl END,
  cma_partner = CASE WHEN cma_partner = @w_re_res_no THEN @w_new_author ELSE cma_partner END, cma_act_user = @w_login_user, cma_act_date = @now
WHERE cma_ppl = @w_re_res_no OR cma_partner = @w_re_res_no;
UPDATE Cost_History SET mc_ppl = @w_new_author WHERE mc_ppl = @w_re_res_no;
DELETE FROM Resources WHERE re_res_no = @w_re_res_no;
