-- Stand-in for the database procedure: the mnemonic of the DMS server that keeps the files of file (p_file_ind,
-- p_file_no): the server of its latest stored file; null when it has none yet.
-- @p_file_ind varchar
-- @p_file_no int
-- @p_dms_server varchar OUTPUT
SELECT NULL AS "@p_dms_server";
SELECT s.fs_server AS "@p_dms_server" FROM Folios_Storage s JOIN Matter_Folios f ON f.Folio_No = s.fs_folio_no
WHERE f.mfo_file_ind = @p_file_ind AND f.mfo_matter = @p_file_no ORDER BY s.fs_id DESC LIMIT 1;
