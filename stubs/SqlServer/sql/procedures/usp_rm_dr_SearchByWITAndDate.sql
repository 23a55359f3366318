-- Stand-in for the database procedure: deeds whose details hold every word of p_search, of a document date
-- between the two dates (a null date leaves that side open), with their client's name and short name, by packet
-- number, at most p_max_records (0: all); p_exec_rel, when given, keeps those of that status.
-- @p_search varchar
-- @p_exec_rel varchar
-- @p_max_records int
-- @p_doc_date_from datetime
-- @p_doc_date_to datetime
SELECT d.*, c.cm_init_name AS client_name, c.cm_sname AS client_sname FROM Deeds d LEFT JOIN Client c ON c.cm_client_no = d.dr_client
WHERE dbo.fn_rm_has_words(d.dr_details, @p_search)
  AND (@p_doc_date_from IS NULL OR date(d.dr_doc_date) >= date(@p_doc_date_from)) AND (@p_doc_date_to IS NULL OR date(d.dr_doc_date) <= date(@p_doc_date_to))
  AND (ifnull(@p_exec_rel, '') = '' OR d.dr_status = @p_exec_rel)
ORDER BY d.dr_packet_no, d.dr_RSN
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
