-- Stand-in for the database procedure: the resources of a work unit (their office, as usp_re_re_SearchByWorkUnit reads it), by name.
-- @p_work_unit varchar
SELECT re_res_no, re_descript, re_type, re_office, re_email_address FROM Resources WHERE re_office = @p_work_unit ORDER BY re_descript;
