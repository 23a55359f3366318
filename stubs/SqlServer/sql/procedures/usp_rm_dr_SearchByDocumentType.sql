-- Stand-in for the database procedure: deeds of a document type with a document date between the two dates, with
-- their client's name and short name, by packet number, at most p_max_records (0: all); p_exec_rel, when given,
-- keeps those of that status.
-- @p_dr_doc_type varchar
-- @p_date_from datetime
-- @p_date_to datetime
-- @p_exec_rel varchar
-- @p_max_records int
SELECT d.*, c.cm_init_name AS client_name, c.cm_sname AS client_sname FROM Deeds d LEFT JOIN Client c ON c.cm_client_no = d.dr_client
WHERE d.dr_doc_type = @p_dr_doc_type AND date(d.dr_doc_date) BETWEEN date(@p_date_from) AND date(@p_date_to)
  AND (ifnull(@p_exec_rel, '') = '' OR d.dr_status = @p_exec_rel)
ORDER BY d.dr_packet_no, d.dr_RSN
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
