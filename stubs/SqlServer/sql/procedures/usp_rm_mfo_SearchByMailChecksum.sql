-- Stand-in for the database procedure: the folios of a saved e-mail: whose stored file has checksum
-- p_checksum or p_checksum_orig and, when p_mail_sent_on is given, was sent then (FoliosDataSet.Folios).
-- Only folios the user may see: no security level, a level among p_sec_levels (comma-separated), or '$' when
-- p_userid wrote it.
-- @p_sec_levels varchar
-- @p_userid varchar
-- @p_checksum varchar
-- @p_mail_sent_on datetime
-- @p_checksum_orig varchar
SELECT f.* FROM vw_Folios f
WHERE f.Folio_No IN (SELECT fs_folio_no FROM Folios_Storage WHERE fs_checksum IN (@p_checksum, @p_checksum_orig)
    AND (@p_mail_sent_on IS NULL OR fs_mail_sent_on = @p_mail_sent_on))
  AND (ifnull(f.mfo_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || f.mfo_sec_level || ',') > 0
    OR (f.mfo_sec_level = '$' AND upper(f.mfo_author) = upper(@p_userid)))
ORDER BY f.mfo_date_crt DESC, f.Folio_No DESC;
