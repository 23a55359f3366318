-- Stand-in for the database procedure: deletes every template view of a template.
-- @p_tv_template varchar
DELETE FROM Template_View WHERE tv_template = @p_tv_template;
