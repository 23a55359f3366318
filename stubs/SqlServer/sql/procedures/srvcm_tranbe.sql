-- Stand-in for the database procedure: gives a bill (w_recid) another billing entity, which must exist.
-- @w_recid int
-- @w_new_entity varchar
-- @w_login_user varchar
SELECT 'Bill ' || @w_recid || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM OpenItem WHERE moi_id = @w_recid);
SELECT 'Entity ' || ifnull(@w_new_entity, '') || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Client WHERE cm_client_no = @w_new_entity);
UPDATE OpenItem SET moi_billing_entity = @w_new_entity, moi_act_user = @w_login_user,
  moi_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
WHERE moi_id = @w_recid;
