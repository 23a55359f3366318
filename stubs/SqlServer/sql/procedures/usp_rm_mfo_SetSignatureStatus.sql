-- Stand-in for the database procedure: sets the e-signing status of folio p_Folio_No as p_login_user (error
-- 50000 for an unknown folio).
-- @p_Folio_No int
-- @p_Signature_Status varchar
-- @p_login_user varchar
SELECT 'Folio ' || @p_Folio_No || ' was not found.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter_Folios WHERE Folio_No = @p_Folio_No);
UPDATE Matter_Folios SET mfo_signature_status = @p_Signature_Status, mfo_act_user = @p_login_user,
  mfo_act_date = max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
    ifnull(strftime('%Y-%m-%d %H:%M:%S.000', mfo_act_date, '+1 second'), ''))
WHERE Folio_No = @p_Folio_No;
