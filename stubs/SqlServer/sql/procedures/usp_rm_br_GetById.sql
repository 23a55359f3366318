-- Stand-in for the database procedure: the brand with id p_br_id (none for an unknown id).
-- @p_br_id int
SELECT * FROM Brands WHERE br_id = @p_br_id;
