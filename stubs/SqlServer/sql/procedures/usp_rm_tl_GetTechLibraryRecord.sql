-- Stand-in for the database procedure: one tech library item (no row for an unknown item number).
-- @p_item_no int
SELECT * FROM Tech_Library WHERE Item_No = @p_item_no;
