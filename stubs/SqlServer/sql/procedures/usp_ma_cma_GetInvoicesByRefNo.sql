-- Stand-in for the database procedure: the bills numbered p_moi_ref_no.
-- @p_moi_ref_no varchar
SELECT * FROM OpenItem WHERE moi_ref_no = @p_moi_ref_no ORDER BY moi_id;
