-- Stand-in for the database procedure: one event of a template.
-- @p_mpd_type varchar
-- @p_mpd_event varchar
SELECT * FROM Matter_Events WHERE mpd_type = @p_mpd_type AND mpd_event = @p_mpd_event;
