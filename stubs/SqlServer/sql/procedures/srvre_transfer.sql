-- Stand-in for the database procedure: hands the work of resource w_re_res_no to author w_new_author (who must be a
-- resource): the kinds flagged (bit 1): bring-ups (To_Do_List tdl_officer), folios (Matter_Folios mfo_author), diary
-- entries (Diary di_officer) and matters (Matter cma_ppl), each stamped with w_login_user and the action date.
-- @w_re_res_no varchar
-- @w_new_author varchar
-- @w_login_user varchar
-- @w_transfer_bringups bit
-- @w_transfer_folios bit
-- @w_transfer_diaries bit
-- @w_transfer_matters bit
SELECT 'Resource ' || ifnull(@w_new_author, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Resources WHERE re_res_no = @w_new_author);
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
UPDATE To_Do_List SET tdl_officer = @w_new_author, tdl_act_user = @w_login_user, tdl_act_date = @now
WHERE tdl_officer = @w_re_res_no AND @w_transfer_bringups = 1;
UPDATE Matter_Folios SET mfo_author = @w_new_author, mfo_act_user = @w_login_user, mfo_act_date = @now
WHERE mfo_author = @w_re_res_no AND @w_transfer_folios = 1;
UPDATE Diary SET di_officer = @w_new_author, di_act_user = @w_login_user, di_act_date = @now
WHERE di_officer = @w_re_res_no AND @w_transfer_diaries = 1;
UPDATE Matter SET cma_ppl = @w_new_author, cma_act_user = @w_login_user, cma_act_date = @now
WHERE cma_ppl = @w_re_res_no AND @w_transfer_matters = 1;
