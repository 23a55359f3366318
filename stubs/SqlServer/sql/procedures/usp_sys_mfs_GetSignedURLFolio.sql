-- Stand-in for the database procedure: the folio that signed URL p_signedURL was handed out for, while it has not
-- expired; no row otherwise.
-- @p_signedURL varchar
SELECT mfs_folio_no FROM Matter_Folios_Signed
WHERE mfs_signed_url = @p_signedURL
  AND datetime(mfs_act_date, '+' || mfs_expiry_hours || ' hours') > datetime('now', 'localtime')
ORDER BY mfs_id DESC LIMIT 1;
