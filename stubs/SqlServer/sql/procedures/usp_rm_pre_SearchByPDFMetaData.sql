-- Stand-in for the database procedure: the templates a PDF form was imported from whose title, author and
-- subject (as its metadata gives them) are p_pre_import_title, p_pre_import_author and p_pre_import_subject,
-- by type.
-- @p_pre_import_title varchar
-- @p_pre_import_author varchar
-- @p_pre_import_subject varchar
SELECT * FROM Precedent_Reg_Search
WHERE w_isbranded = 0 AND COALESCE(pre_import_title, '') = @p_pre_import_title AND COALESCE(pre_import_author, '') = @p_pre_import_author
  AND COALESCE(pre_import_subject, '') = @p_pre_import_subject
ORDER BY pre_type;
