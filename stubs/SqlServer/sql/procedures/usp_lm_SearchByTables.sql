-- Stand-in for the database procedure: the tables that have field properties (lm_table of ZLM_Properties), each with
-- its number of fields and how many are audited. p_res_No, the resource asking, is taken and not needed here.
-- @p_res_No varchar
SELECT lm_table, count(*) AS field_count, sum(lm_audit = 'Y') AS audited_count FROM ZLM_Properties
WHERE ifnull(lm_table, '') <> '' GROUP BY lm_table ORDER BY lm_table;
