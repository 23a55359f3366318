-- Stand-in for the database procedure: deletes one form, with its branded variants and field definitions, if
-- its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_wp_act_date datetime
-- @p_wp_act_user varchar
-- @p_wp_id int
SELECT 'The form was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Forms WHERE wp_id = @p_wp_id AND wp_act_date = @p_wp_act_date);
DELETE FROM Forms_Brand WHERE wpb_form_no = (SELECT wp_form_no FROM Forms WHERE wp_id = @p_wp_id);
DELETE FROM FormDefinition WHERE fd_form_no = (SELECT wp_form_no FROM Forms WHERE wp_id = @p_wp_id);
DELETE FROM Forms WHERE wp_id = @p_wp_id;
