-- Stand-in for the database procedure: saves one matter reference. p_action 'Add' inserts it and returns its new
-- id; 'Modify' updates it if its action date is still the one read (error 50000 if not, or if it no longer
-- exists). Both stamp a new action date. Error 50000 too when its matter does not exist.
-- @p_action varchar
-- @p_cmrf_act_date datetime
-- @p_cmrf_act_usr varchar
-- @p_cmrf_details7 varchar
-- @p_cmrf_id int OUTPUT
-- @p_cmrf_matter int
-- @p_cmrf_ref varchar
-- @p_cmrf_remarks varchar
-- @p_cmrf_type varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The matter reference was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM MatterReferences WHERE cmrf_id = @p_cmrf_id AND (@p_cmrf_act_date IS NULL OR cmrf_act_date = @p_cmrf_act_date));
SELECT 'Matter ' || ifnull(@p_cmrf_matter, '') || ' does not exist.' AS "@error"
WHERE @p_action IN ('Add', 'Modify') AND NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_cmrf_matter);
INSERT INTO MatterReferences (cmrf_act_date, cmrf_act_usr, cmrf_details7, cmrf_matter, cmrf_ref, cmrf_remarks,
  cmrf_type)
SELECT @now, @p_cmrf_act_usr, @p_cmrf_details7, @p_cmrf_matter, @p_cmrf_ref, @p_cmrf_remarks,
  @p_cmrf_type WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_cmrf_id" WHERE @p_action = 'Add';
UPDATE MatterReferences SET cmrf_act_date = @now, cmrf_act_usr = @p_cmrf_act_usr,
  cmrf_details7 = @p_cmrf_details7, cmrf_matter = @p_cmrf_matter, cmrf_ref = @p_cmrf_ref,
  cmrf_remarks = @p_cmrf_remarks, cmrf_type = @p_cmrf_type
WHERE @p_action = 'Modify' AND cmrf_id = @p_cmrf_id;
