-- Stand-in for the database procedure: the scanned documents of folio p_sc_folio_no (ScanDocDataSet.ScanDocs),
-- first scanned first.
-- @p_sc_folio_no int
SELECT sc_id, sc_act_date, sc_author, sc_date_crt, sc_date_read, sc_date_sr, sc_file_action, sc_file_ind, sc_file_no,
  sc_folio_no, sc_from, sc_info_type, sc_instructions, sc_named_url, sc_no_pages, sc_read_status, sc_ref_no, sc_scan_date,
  sc_scan_user, sc_server, sc_text_word, sc_type, sc_url, sc_work_unit
FROM ScanDocs WHERE sc_folio_no = @p_sc_folio_no ORDER BY sc_id;
