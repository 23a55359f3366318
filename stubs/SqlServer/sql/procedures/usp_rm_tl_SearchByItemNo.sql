-- Stand-in for the database procedure: the tech library item of an item number.
-- @p_item_no int
-- @p_max_records int
SELECT * FROM Tech_Library WHERE Item_No = @p_item_no ORDER BY Item_No
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
