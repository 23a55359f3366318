-- Stand-in for the database procedure: the work attributes a matter of that work type takes: those of its
-- template (the work type) and of the firm-wide template ZZZZ.
-- @p_work_Type varchar
SELECT * FROM Work_Attribute WHERE caf_work_type IN (@p_work_Type, 'ZZZZ')
ORDER BY CASE caf_work_type WHEN 'ZZZZ' THEN 1 ELSE 0 END, caf_field_id;
