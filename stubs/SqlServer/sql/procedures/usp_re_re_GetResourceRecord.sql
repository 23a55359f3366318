-- Stand-in for the database procedure: the Resources row of id p_re_id (none for an unknown id).
-- @p_re_id int
SELECT * FROM Resources WHERE re_id = @p_re_id;
