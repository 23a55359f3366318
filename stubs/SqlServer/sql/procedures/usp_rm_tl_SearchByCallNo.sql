-- Stand-in for the database procedure: the tech library items whose call number (tl_ext_ref) begins with
-- p_tl_ext_ref, at most p_max_records (0: all).
-- @p_tl_ext_ref varchar
-- @p_max_records int
SELECT * FROM Tech_Library WHERE tl_ext_ref LIKE @p_tl_ext_ref || '%' ORDER BY tl_ext_ref, Item_No
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
