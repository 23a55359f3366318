-- Stand-in for the database procedure: the work done on matter p_matter that client web resource p_re_res_no
-- sees (none unless it sees the matter), newest first: its folios open to client web access, documents (those
-- with stored files) when p_include_documents is 'Y' and file notes (the others) when p_include_file_notes is
-- 'Y', and when p_include_tasks is 'Y' the time recorded on it (costs of type T).
-- @p_matter int
-- @p_re_res_no varchar
-- @p_include_tasks varchar
-- @p_include_file_notes varchar
-- @p_include_documents varchar
SELECT * FROM (
  SELECT mfo_date_crt AS work_date, CASE WHEN n > 0 THEN 'Document' ELSE 'File note' END AS work_type,
         trim(COALESCE(mfo_type, '') || ' ' || COALESCE(mfo_to_from, '')) AS work_details, n AS work_document_count, Folio_No AS work_folio_no
  FROM (SELECT f.*, (SELECT count(*) FROM Folios_Storage WHERE fs_folio_no = Folio_No) AS n FROM Matter_Folios f
        WHERE mfo_matter = @p_matter AND mfo_client_web_access = 'Y')
  WHERE (n > 0 AND @p_include_documents = 'Y') OR (n = 0 AND @p_include_file_notes = 'Y')
  UNION ALL
  SELECT mc_date, 'Task', mc_nar, 0, NULL FROM Cost_History WHERE mc_matter = @p_matter AND mc_tr_type = 'T' AND @p_include_tasks = 'Y')
WHERE EXISTS (SELECT 1 FROM CWA_Resource_Matters WHERE cw_res_no = @p_re_res_no AND cw_matter = @p_matter)
ORDER BY work_date DESC;
