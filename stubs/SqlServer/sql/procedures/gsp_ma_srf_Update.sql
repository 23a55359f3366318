-- Stand-in for the database procedure: saves one folio made from a search result. 'Add' inserts it; 'Modify'
-- updates it if its action date is still the one read (error 50000 if not). Both set the action date to now.
-- @p_action varchar
-- @p_srf_act_date datetime
-- @p_srf_act_user varchar
-- @p_srf_id int
-- @p_srf_guid varchar
-- @p_srf_matter int
-- @p_srf_provider varchar
-- @p_srf_folio_no int
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The search result folio was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Search_Result_Folios WHERE srf_id = @p_srf_id AND srf_act_date = @p_srf_act_date);
INSERT INTO Search_Result_Folios (srf_guid, srf_matter, srf_provider, srf_folio_no, srf_ins_date, srf_ins_user, srf_act_date, srf_act_user)
SELECT @p_srf_guid, @p_srf_matter, @p_srf_provider, @p_srf_folio_no, @now, @p_srf_act_user, @now, @p_srf_act_user WHERE @p_action = 'Add';
UPDATE Search_Result_Folios SET srf_guid = @p_srf_guid, srf_matter = @p_srf_matter, srf_provider = @p_srf_provider, srf_folio_no = @p_srf_folio_no,
  srf_act_date = @now, srf_act_user = @p_srf_act_user
WHERE @p_action = 'Modify' AND srf_id = @p_srf_id;
