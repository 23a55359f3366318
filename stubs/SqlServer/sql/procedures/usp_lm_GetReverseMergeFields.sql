-- Stand-in for the database procedure: the fields that a reverse merge may write back (ZLM_Properties rows with
-- lm_merge 'Y'), with their label, description, table and parameter type, by name.
SELECT lm_id, lm_name, lm_label, lm_description, lm_table, lm_par_type, lm_date_only
FROM ZLM_Properties WHERE lm_merge = 'Y' ORDER BY lm_name, lm_id;
