-- Stand-in for the database procedure: sets a matter's reference of one type - updates the reference of that
-- type when the matter has one, else adds it; error 50000 when the matter does not exist.
-- @p_cmrf_matter int
-- @p_cmrf_type varchar
-- @p_cmrf_ref varchar
-- @p_cmrf_act_usr varchar
SELECT 'Matter ' || @p_cmrf_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_cmrf_matter);
UPDATE MatterReferences SET cmrf_ref = @p_cmrf_ref, cmrf_act_usr = @p_cmrf_act_usr, cmrf_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
WHERE cmrf_matter = @p_cmrf_matter AND cmrf_type = @p_cmrf_type;
INSERT INTO MatterReferences (cmrf_matter, cmrf_type, cmrf_ref, cmrf_act_usr, cmrf_act_date, cmrf_details7, cmrf_remarks)
SELECT @p_cmrf_matter, @p_cmrf_type, @p_cmrf_ref, @p_cmrf_act_usr, strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), '', ''
WHERE NOT EXISTS (SELECT 1 FROM MatterReferences WHERE cmrf_matter = @p_cmrf_matter AND cmrf_type = @p_cmrf_type);
