-- Stand-in for the database procedure: one file part (no row for an unknown id).
-- @p_fip_id int
SELECT * FROM File_Parts WHERE fip_ID = @p_fip_id;
