-- Stand-in for the database procedure: the asset of an id.
-- @p_as_id int
SELECT * FROM Assets WHERE as_ID = @p_as_id;
