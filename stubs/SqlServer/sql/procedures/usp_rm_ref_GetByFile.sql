-- Stand-in for the database procedure: the referrals of one item (file indicator and number). Referrals of the
-- cabinets holding the item (p_include_cabinet_items) are not in the stand-in, so none is withheld and
-- p_cabinet_security_denied is 'N'.
-- @p_ref_file_ind varchar
-- @p_ref_file_no varchar
-- @p_include_cabinet_items varchar
-- @p_userid varchar
-- @p_sec_levels varchar
-- @p_cabinet_security_denied varchar OUTPUT
SELECT 'N' AS "@p_cabinet_security_denied";
SELECT * FROM File_Referrals WHERE ref_file_ind = @p_ref_file_ind AND ref_file_no = @p_ref_file_no ORDER BY ref_id;
