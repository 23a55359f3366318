-- Stand-in for the database procedure: deletes one event if its action date is still the one read (error
-- 50000 if not).
-- @p_action varchar
-- @p_mpd_act_date datetime
-- @p_mpd_act_usr varchar
-- @p_mpd_id int
SELECT 'The event was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Matter_Events WHERE mpd_ID = @p_mpd_id AND mpd_act_date = @p_mpd_act_date);
DELETE FROM Matter_Events WHERE mpd_ID = @p_mpd_id;
