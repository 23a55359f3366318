-- Stand-in for the database procedure: maps each work unit of the comma-separated list p_work_units to brand
-- p_brand_code (adding the mappings it lacks, changing the others); error 50000 for an unknown brand.
-- @p_work_units varchar
-- @p_brand_code varchar
-- @p_act_user varchar
SELECT 'Brand ' || @p_brand_code || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Brands WHERE br_brand_code = @p_brand_code);
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
WITH RECURSIVE split(unit, rest) AS (
  SELECT '', @p_work_units || ','
  UNION ALL SELECT trim(substr(rest, 1, instr(rest, ',') - 1)), substr(rest, instr(rest, ',') + 1) FROM split WHERE rest <> '')
INSERT INTO Brands_Mapping (brm_work_unit, brm_brand_code, brm_ins_date, brm_ins_user, brm_act_date, brm_act_user)
SELECT unit, @p_brand_code, @now, @p_act_user, @now, @p_act_user FROM split WHERE unit <> ''
ON CONFLICT (brm_work_unit) DO UPDATE SET brm_brand_code = excluded.brm_brand_code, brm_act_date = excluded.brm_act_date, brm_act_user = excluded.brm_act_user;
