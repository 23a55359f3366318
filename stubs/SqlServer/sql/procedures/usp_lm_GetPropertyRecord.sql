-- Stand-in for the database procedure: the field properties (ZLM_Properties) row of id p_lm_id.
-- @p_lm_id int
SELECT * FROM ZLM_Properties WHERE lm_id = @p_lm_id;
