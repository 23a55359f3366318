-- Stand-in for the database procedure: saves the archive record of a purged matter. p_action 'Add' inserts
-- it, 'Modify' updates p_cmv_matter's if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_cmv_act_date datetime
-- @p_cmv_act_usr varchar
-- @p_cmv_arch_no int
-- @p_cmv_client varchar
-- @p_cmv_date_arc datetime
-- @p_cmv_date_op datetime
-- @p_cmv_date_cl datetime
-- @p_cmv_desc varchar
-- @p_cmv_destroy_date datetime
-- @p_cmv_destroy_date_actual datetime
-- @p_cmv_image_ref varchar
-- @p_cmv_location varchar
-- @p_cmv_matter int
-- @p_cmv_missing varchar
-- @p_cmv_no_parts int
-- @p_cmv_review_date datetime
-- @p_cmv_office varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The archived matter was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM ArchiveMatters WHERE cmv_matter = @p_cmv_matter AND cmv_act_date = @p_cmv_act_date);
INSERT INTO ArchiveMatters (cmv_matter, cmv_act_date, cmv_act_usr, cmv_arch_no, cmv_client, cmv_date_arc, cmv_date_op, cmv_date_cl, cmv_desc,
  cmv_destroy_date, cmv_destroy_date_actual, cmv_image_ref, cmv_location, cmv_missing, cmv_no_parts, cmv_review_date, cmv_office)
SELECT @p_cmv_matter, @now, @p_cmv_act_usr, @p_cmv_arch_no, @p_cmv_client, @p_cmv_date_arc, @p_cmv_date_op, @p_cmv_date_cl, @p_cmv_desc,
  @p_cmv_destroy_date, @p_cmv_destroy_date_actual, @p_cmv_image_ref, @p_cmv_location, @p_cmv_missing, @p_cmv_no_parts, @p_cmv_review_date,
  @p_cmv_office
WHERE @p_action = 'Add';
UPDATE ArchiveMatters SET cmv_act_date = @now, cmv_act_usr = @p_cmv_act_usr, cmv_arch_no = @p_cmv_arch_no, cmv_client = @p_cmv_client,
  cmv_date_arc = @p_cmv_date_arc, cmv_date_op = @p_cmv_date_op, cmv_date_cl = @p_cmv_date_cl, cmv_desc = @p_cmv_desc,
  cmv_destroy_date = @p_cmv_destroy_date, cmv_destroy_date_actual = @p_cmv_destroy_date_actual, cmv_image_ref = @p_cmv_image_ref,
  cmv_location = @p_cmv_location, cmv_missing = @p_cmv_missing, cmv_no_parts = @p_cmv_no_parts, cmv_review_date = @p_cmv_review_date,
  cmv_office = @p_cmv_office
WHERE @p_action = 'Modify' AND cmv_matter = @p_cmv_matter;
