-- Stand-in for the database procedure: files a folio with a bill (bill_folio); filing it again changes nothing.
-- @p_mbf_ref_no varchar
-- @p_mbf_folio_no int
-- @p_mbf_act_user varchar
INSERT OR IGNORE INTO bill_folio (mbf_ref_no, mbf_folio_no, mbf_act_date, mbf_act_user)
VALUES (@p_mbf_ref_no, @p_mbf_folio_no, strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), @p_mbf_act_user);
