-- Stand-in for the database procedure: the template views (labelled variables in groups) of a template.
-- @p_tv_template varchar
SELECT * FROM Template_View WHERE tv_template = @p_tv_template ORDER BY tv_group, tv_seq, tv_id;
