-- Stand-in for the database procedure: saves one form row (SqlHelper.UpdateRecords: p_ and each column of
-- the table as the form searches return it, without wpb_id and wpb_brand). 'Add' inserts it; 'Modify' updates
-- it if its action date is still the one read (error 50000 if not). A form number taken fails (duplicate key).
-- @p_action varchar
-- @p_wp_id int = NULL
-- @p_wp_form_no varchar
-- @p_wp_description varchar = NULL
-- @p_wp_template varchar = NULL
-- @p_wp_visible varchar = 'Y'
-- @p_wp_act_date datetime = NULL
-- @p_wp_act_user varchar = NULL
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The form was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Forms WHERE wp_id = @p_wp_id AND wp_act_date = @p_wp_act_date);
INSERT INTO Forms (wp_form_no, wp_description, wp_template, wp_visible, wp_ins_date, wp_ins_user, wp_act_date, wp_act_user)
SELECT @p_wp_form_no, @p_wp_description, @p_wp_template, @p_wp_visible, @now, @p_wp_act_user, @now, @p_wp_act_user WHERE @p_action = 'Add';
UPDATE Forms SET wp_form_no = @p_wp_form_no, wp_description = @p_wp_description, wp_template = @p_wp_template, wp_visible = @p_wp_visible,
  wp_act_date = @now, wp_act_user = @p_wp_act_user
WHERE @p_action = 'Modify' AND wp_id = @p_wp_id;
