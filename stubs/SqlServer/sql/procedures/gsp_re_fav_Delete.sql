-- Stand-in for the database procedure: deletes one favourite (Favourites), row p_fav_id, if its action date is
-- still p_fav_act_date (error 50000 if not, or if the row does not exist).
-- @p_action varchar
-- @p_fav_act_date datetime
-- @p_fav_act_user varchar
-- @p_fav_id int
SELECT 'The favourite was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Favourites WHERE fav_id = @p_fav_id AND fav_act_date IS @p_fav_act_date);
DELETE FROM Favourites WHERE fav_id = @p_fav_id;
