-- Stand-in for the database procedure: when the work attributes of a template (with ZZZZ's when
-- p_include_zzzz is 'Y') were last changed; none: the lowest date.
-- @p_caf_work_type varchar
-- @p_include_zzzz varchar = 'N'
-- @p_act_date datetime OUTPUT
SELECT ifnull(max(caf_act_date), '1900-01-01 00:00:00.000') AS "@p_act_date" FROM Work_Attribute
WHERE caf_work_type = @p_caf_work_type OR (@p_include_zzzz = 'Y' AND caf_work_type = 'ZZZZ');
