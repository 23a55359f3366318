-- Stand-in for the database procedure: records a signed URL handed out for folio p_mfs_folio_no (p_action 'Add'),
-- valid for p_mfs_expiry_hours from p_mfs_act_date; error 50000 for an unknown folio (folio 0: a URL for no folio yet,
-- as 026's folio upload URL).
-- @p_action varchar
-- @p_mfs_act_date datetime
-- @p_mfs_act_user varchar
-- @p_mfs_folio_no int
-- @p_mfs_signed_url varchar
-- @p_mfs_expiry_hours int
-- @p_mfs_id int
SELECT 'Folio ' || @p_mfs_folio_no || ' was not found.' AS "@error"
WHERE @p_mfs_folio_no <> 0 AND NOT EXISTS (SELECT 1 FROM Matter_Folios WHERE Folio_No = @p_mfs_folio_no);
INSERT INTO Matter_Folios_Signed (mfs_act_date, mfs_act_user, mfs_expiry_hours, mfs_folio_no, mfs_signed_url)
SELECT @p_mfs_act_date, @p_mfs_act_user, @p_mfs_expiry_hours, @p_mfs_folio_no, @p_mfs_signed_url WHERE @p_action = 'Add';
