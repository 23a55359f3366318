-- Stand-in for the database procedure: the e-mail address of resource p_re_res_no.
-- @p_re_res_no varchar
SELECT re_email_address FROM Resources WHERE re_res_no = @p_re_res_no;
