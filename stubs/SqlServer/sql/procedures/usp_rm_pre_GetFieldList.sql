-- Stand-in for the database procedure: the field titles valid for a template, one row each in the order of its
-- comma-separated field list (pre_field_list): of the template of type p_pre_type, or with an empty type of
-- the template whose branded variant is p_prb_id.
-- @p_pre_type varchar
-- @p_prb_id int = 0
WITH RECURSIVE split(n, field, rest) AS (
  SELECT 0, '', COALESCE(pre_field_list, '') || ',' FROM Precedent_Reg
  WHERE (@p_pre_type <> '' AND pre_type = @p_pre_type) OR (@p_pre_type = '' AND pre_ID = (SELECT prb_pre_id FROM Precedent_Reg_Brand WHERE prb_id = @p_prb_id))
  UNION ALL SELECT n + 1, trim(substr(rest, 1, instr(rest, ',') - 1)), substr(rest, instr(rest, ',') + 1) FROM split WHERE rest <> '')
SELECT n AS w_field_no, field AS w_field_title FROM split WHERE n > 0 AND field <> '' ORDER BY n;
