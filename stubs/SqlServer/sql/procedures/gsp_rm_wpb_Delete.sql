-- Stand-in for the database procedure: deletes one branded form variant if its action date is still the one
-- read (error 50000 if not).
-- @p_action varchar
-- @p_wpb_act_date datetime
-- @p_wpb_act_user varchar
-- @p_wpb_id int
SELECT 'The branded form was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Forms_Brand WHERE wpb_id = @p_wpb_id AND wpb_act_date = @p_wpb_act_date);
DELETE FROM Forms_Brand WHERE wpb_id = @p_wpb_id;
