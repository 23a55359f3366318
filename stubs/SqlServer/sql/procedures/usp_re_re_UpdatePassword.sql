-- Stand-in for the database procedure: stores a new password hash for resource p_re_res_no; every caller passes the salted hash
-- (ProtectLibrary.HashPassword), so the row leaves the old method 1 for method 2. The replaced password is kept in
-- PriorPasswords (srvre_prior_passwords) and re_date_pwc becomes today.
-- @p_re_res_no varchar
-- @p_re_password varchar
-- @p_act_user varchar
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
INSERT INTO PriorPasswords (re_res_no, re_password, re_date_pwc)
SELECT re_res_no, re_password, ifnull(re_date_pwc, @now)
FROM Resources WHERE re_res_no = @p_re_res_no AND re_password IS NOT NULL;
UPDATE Resources SET re_password = @p_re_password, re_p_method = 2, re_act_usr = @p_act_user, re_act_date = @now,
       re_date_pwc = strftime('%Y-%m-%d 00:00:00.000', 'now', 'localtime')
WHERE re_res_no = @p_re_res_no;
