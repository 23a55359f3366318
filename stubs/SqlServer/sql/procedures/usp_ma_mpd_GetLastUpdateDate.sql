-- Stand-in for the database procedure: when the events or tasks of a template were last changed; none: the
-- lowest date.
-- @p_mpd_type varchar
-- @p_act_date datetime OUTPUT
SELECT ifnull(max(d), '1900-01-01 00:00:00.000') AS "@p_act_date" FROM (
  SELECT mpd_act_date AS d FROM Matter_Events WHERE mpd_type = @p_mpd_type
  UNION ALL SELECT met_act_date FROM Matter_Event_Tasks WHERE met_type = @p_mpd_type);
