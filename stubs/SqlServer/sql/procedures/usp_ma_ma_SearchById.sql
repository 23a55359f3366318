-- Stand-in for the database procedure: one attribute value by its id.
-- @p_ma_ID int
SELECT * FROM VMatter_Att_Values WHERE ma_ID = @p_ma_ID;
