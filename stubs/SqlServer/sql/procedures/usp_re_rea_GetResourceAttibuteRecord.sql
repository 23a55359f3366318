-- Stand-in for the database procedure: the Resource_Attr row (skill) of id p_rea_id.
-- @p_rea_id int
SELECT * FROM Resource_Attr WHERE rea_ID = @p_rea_id;
