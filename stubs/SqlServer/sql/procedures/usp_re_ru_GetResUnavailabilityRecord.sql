-- Stand-in for the database procedure: the Resource_Unavailability row of id p_ru_id.
-- @p_ru_id int
SELECT * FROM Resource_Unavailability WHERE ru_ID = @p_ru_id;
