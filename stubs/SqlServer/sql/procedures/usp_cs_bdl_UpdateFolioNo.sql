-- Stand-in for the database procedure: records the folio that keeps a bank deposit listing (error 50000 for an
-- unknown listing).
-- @p_bdl_id int
-- @p_bdl_folio_no int
-- @p_bdl_act_user varchar
SELECT 'Bank deposit listing ' || @p_bdl_id || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Bank_Deposit_Listings WHERE bdl_id = @p_bdl_id);
UPDATE Bank_Deposit_Listings SET bdl_folio_no = @p_bdl_folio_no, bdl_act_user = @p_bdl_act_user,
  bdl_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
WHERE bdl_id = @p_bdl_id;
