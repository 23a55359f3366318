-- Stand-in for the database procedure: the field properties (ZLM_Properties) of the fields named in the
-- comma-separated list p_lm_names, one row per field.
-- @p_lm_names varchar
SELECT * FROM ZLM_Properties
WHERE instr(',' || @p_lm_names || ',', ',' || lm_name || ',') > 0
  AND lm_id = (SELECT min(p.lm_id) FROM ZLM_Properties p WHERE p.lm_name = ZLM_Properties.lm_name)
ORDER BY lm_name;
