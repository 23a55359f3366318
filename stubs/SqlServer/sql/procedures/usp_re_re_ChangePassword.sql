-- Stand-in for the database procedure: a user's own change of password: stores the new hash p_re_password for
-- resource p_re_res_no (error 50000 for an unknown resource), keeps the replaced one in PriorPasswords and sets the
-- day of the change (re_date_pwc) to today.
-- @p_re_res_no varchar
-- @p_re_password varchar
SELECT 'Resource ' || @p_re_res_no || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Resources WHERE re_res_no = @p_re_res_no);
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
INSERT INTO PriorPasswords (re_res_no, re_password, re_date_pwc)
SELECT re_res_no, re_password, ifnull(re_date_pwc, @now)
FROM Resources WHERE re_res_no = @p_re_res_no AND re_password IS NOT NULL;
UPDATE Resources SET re_password = @p_re_password, re_act_date = @now, re_act_usr = @p_re_res_no,
  re_date_pwc = strftime('%Y-%m-%d 00:00:00.000', 'now', 'localtime')
WHERE re_res_no = @p_re_res_no;
