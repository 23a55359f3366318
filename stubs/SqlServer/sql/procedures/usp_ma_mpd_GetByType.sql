-- Stand-in for the database procedure: the events of a template.
-- @p_mpd_type varchar
SELECT * FROM Matter_Events WHERE mpd_type = @p_mpd_type ORDER BY mpd_event;
