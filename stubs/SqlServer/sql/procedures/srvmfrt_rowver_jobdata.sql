-- Stand-in for the database procedure: up to p_max_records folio changes to index, from row version p_next_row_ver
-- on ('0x' and 16 hex digits), oldest first, leaving out those marked skip: each folio as the search index holds it
-- (Id the folio number, FileNo its matter, Precis its text, OverrideFileName the name of its first stored file, ...),
-- its row version, whether it was deleted, the DMS server of its first stored file with that server's address
-- (parameter DS/server's Par_parent) and whether in-document searching is on there (its Par_Flag 'Y').
-- @p_max_records int
-- @p_next_row_ver varchar
SELECT r.mfr_folio_no AS Id, ifnull(f.mfo_matter, 0) AS FileNo, f.mfo_file_ind AS FileInd, f.mfo_author AS Author,
  f.mfo_type AS DocTemplate, f.mfo_text_word7 AS Precis, f.mfo_to_from AS ToFrom, s.fs_file_name AS OverrideFileName,
  f.mfo_reg_type AS RegisterType, f.mfo_sec_level AS SecurityLevel, f.mfo_date_crt AS DateOfWriting,
  printf('0x%016X', r.mfr_row_ver) AS RowVersion, r.mfr_deleted AS Deleted, s.fs_server AS DmsServer,
  d.Par_parent AS DmsAddress, CASE WHEN upper(d.Par_Flag) = 'Y' THEN 1 ELSE 0 END AS DmsFullTextEnabled,
  s.fs_storage AS DocumentPath
FROM Matter_Folios_RowVer r
LEFT JOIN Matter_Folios f ON f.Folio_No = r.mfr_folio_no
LEFT JOIN Folios_Storage s ON s.fs_id = (SELECT min(fs_id) FROM Folios_Storage WHERE fs_folio_no = r.mfr_folio_no)
LEFT JOIN Parameters d ON d.Par_Type = 'DS' AND d.Par_Code = s.fs_server
WHERE printf('0x%016X', r.mfr_row_ver) >= @p_next_row_ver AND r.mfr_skip = 0
ORDER BY r.mfr_row_ver
LIMIT @p_max_records;
