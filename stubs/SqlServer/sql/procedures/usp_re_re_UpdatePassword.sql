-- Stand-in for the database procedure: stores a new password hash for resource p_re_res_no; every caller passes the salted hash
-- (ProtectLibrary.HashPassword), so the row leaves the old method 1 for method 2.
-- @p_re_res_no varchar
-- @p_re_password varchar
-- @p_act_user varchar
UPDATE Resources SET re_password = @p_re_password, re_p_method = 2, re_act_usr = @p_act_user,
       re_act_date = strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')
WHERE re_res_no = @p_re_res_no;
