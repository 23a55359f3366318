-- Stand-in for the database procedure: the Programs row of id p_prg_ID.
-- @p_prg_ID int
SELECT * FROM Programs WHERE prg_ID = @p_prg_ID;
