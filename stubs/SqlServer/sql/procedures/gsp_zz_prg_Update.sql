-- Stand-in for the database procedure: saves one program (Programs). p_action 'Add' inserts it, any other action
-- updates row p_prg_id if its action date is still p_prg_act_date (error 50000 if not); both stamp the action
-- date.
-- @p_action varchar
-- @p_prg_act_date datetime
-- @p_prg_act_user varchar
-- @p_prg_code varchar
-- @p_prg_help varchar
-- @p_prg_id int
-- @p_prg_image varchar
-- @p_prg_internal varchar
-- @p_prg_options varchar
-- @p_prg_password varchar
-- @p_prg_program varchar
-- @p_prg_select varchar
-- @p_prg_title varchar
-- @p_prg_type varchar
-- @p_prg_user varchar
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
SELECT 'The program was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM Programs WHERE prg_ID = @p_prg_id AND prg_act_date IS @p_prg_act_date);
INSERT INTO Programs (prg_act_user, prg_code, prg_help, prg_image, prg_internal, prg_options, prg_password,
  prg_program, prg_select, prg_title, prg_type, prg_user, prg_act_date)
SELECT @p_prg_act_user, @p_prg_code, @p_prg_help, @p_prg_image, @p_prg_internal, @p_prg_options, @p_prg_password,
  @p_prg_program, @p_prg_select, @p_prg_title, @p_prg_type, @p_prg_user, @now WHERE @p_action = 'Add';
UPDATE Programs SET prg_act_user = @p_prg_act_user, prg_code = @p_prg_code, prg_help = @p_prg_help, prg_image =
  @p_prg_image, prg_internal = @p_prg_internal, prg_options = @p_prg_options, prg_password = @p_prg_password,
  prg_program = @p_prg_program, prg_select = @p_prg_select, prg_title = @p_prg_title, prg_type = @p_prg_type, prg_user
  = @p_prg_user, prg_act_date = @now
WHERE @p_action <> 'Add' AND prg_ID = @p_prg_id;
