-- Stand-in for the database procedure: the field properties (ZLM_Properties) of field p_lm_name.
-- @p_lm_name varchar
SELECT * FROM ZLM_Properties WHERE lm_name = @p_lm_name ORDER BY lm_id;
