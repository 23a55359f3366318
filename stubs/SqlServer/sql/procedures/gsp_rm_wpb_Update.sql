-- Stand-in for the database procedure: saves one branded form variant (SqlHelper.UpdateRecords: p_ and each
-- column of FormsDataSet.Forms_Brand). 'Add' inserts it for form wpb_form_no (error 50000 for an unknown form);
-- 'Modify' updates it if its action date is still the one read (error 50000 if not). A second variant of a
-- form for the same brand fails (duplicate key).
-- @p_action varchar
-- @p_wpb_id int = NULL
-- @p_wpb_form_no varchar
-- @p_wpb_brand varchar
-- @p_wpb_template varchar = NULL
-- @p_wpb_act_date datetime = NULL
-- @p_wpb_act_user varchar = NULL
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Form ' || @p_wpb_form_no || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Forms WHERE wp_form_no = @p_wpb_form_no);
SELECT 'The branded form was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Forms_Brand WHERE wpb_id = @p_wpb_id AND wpb_act_date = @p_wpb_act_date);
INSERT INTO Forms_Brand (wpb_form_no, wpb_brand, wpb_template, wpb_ins_date, wpb_ins_user, wpb_act_date, wpb_act_user)
SELECT @p_wpb_form_no, @p_wpb_brand, @p_wpb_template, @now, @p_wpb_act_user, @now, @p_wpb_act_user WHERE @p_action = 'Add';
UPDATE Forms_Brand SET wpb_form_no = @p_wpb_form_no, wpb_brand = @p_wpb_brand, wpb_template = @p_wpb_template, wpb_act_date = @now, wpb_act_user = @p_wpb_act_user
WHERE @p_action = 'Modify' AND wpb_id = @p_wpb_id;
