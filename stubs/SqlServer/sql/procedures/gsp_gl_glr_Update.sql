-- Stand-in for the database procedure: saves one GL report code. 'Add' inserts it, 'Modify' updates it by glr_id if its
-- action date is still the one read (error 50000 if not), 'AddModify' (bulk import) inserts or updates it by its code.
-- @p_action varchar
-- @p_glr_act_date varchar
-- @p_glr_act_user varchar
-- @p_glr_code varchar
-- @p_glr_descr varchar
-- @p_glr_flip_sign varchar
-- @p_glr_header varchar
-- @p_glr_id int
-- @p_glr_markup_pc varchar
-- @p_glr_section varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The report code was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM ReportCodes WHERE glr_id = @p_glr_id AND glr_act_date = @p_glr_act_date);
SELECT 'The report code ' || @p_glr_code || ' already exists.' AS "@error"
WHERE @p_action = 'Add' AND EXISTS (SELECT 1 FROM ReportCodes WHERE glr_code = @p_glr_code);
UPDATE ReportCodes SET glr_code = @p_glr_code, glr_descr = @p_glr_descr, glr_flip_sign = @p_glr_flip_sign, glr_header = @p_glr_header,
  glr_markup_pc = @p_glr_markup_pc, glr_section = @p_glr_section, glr_act_date = @now, glr_act_user = @p_glr_act_user
WHERE (@p_action = 'Modify' AND glr_id = @p_glr_id) OR (@p_action = 'AddModify' AND glr_code = @p_glr_code);
INSERT INTO ReportCodes (glr_code, glr_descr, glr_flip_sign, glr_header, glr_markup_pc, glr_section, glr_act_date, glr_act_user)
SELECT @p_glr_code, @p_glr_descr, @p_glr_flip_sign, @p_glr_header, @p_glr_markup_pc, @p_glr_section, @now, @p_glr_act_user
WHERE @p_action = 'Add' OR (@p_action = 'AddModify' AND NOT EXISTS (SELECT 1 FROM ReportCodes WHERE glr_code = @p_glr_code));
