-- Stand-in for the database procedure: the passwords (hashes) that resource p_re_res_no had before, newest first,
-- as usp_re_re_UpdatePassword and usp_re_re_ChangePassword keep them in PriorPasswords.
-- @p_re_res_no varchar
SELECT re_res_no, re_password, re_date_pwc FROM PriorPasswords WHERE re_res_no = @p_re_res_no
ORDER BY re_date_pwc DESC, rowid DESC;
