-- Stand-in for the database procedure: the label of each field (ZLM_Properties: name, then label) that has one.
SELECT lm_name, lm_label FROM ZLM_Properties WHERE ifnull(lm_label, '') <> '' ORDER BY lm_name;
