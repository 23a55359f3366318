-- Stand-in for the database procedure: saves one search result (SearchManager after an outside search,
-- SearchProviderManager for the provider jobs). 'Add' inserts it; 'Modify' updates result p_sr_id if its action
-- date is still the one read (error 50000 if not). Both set the action date to now.
-- @p_action varchar
-- @p_sr_act_date datetime
-- @p_sr_act_user varchar
-- @p_sr_folio_no int
-- @p_sr_id int
-- @p_sr_input_parameters varchar
-- @p_sr_matter_id int
-- @p_sr_method_name varchar
-- @p_sr_output varchar
-- @p_sr_provider_reference varchar
-- @p_sr_status varchar
-- @p_sr_zsm_id int
-- @p_sr_client_reference varchar
-- @p_sr_status_details varchar
-- @p_sr_online_url varchar
-- @p_sr_search_user varchar
-- @p_sr_provider varchar
-- @p_sr_cost_id int
-- @p_sr_search_date datetime
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The search result was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Search_Results WHERE sr_id = @p_sr_id AND sr_act_date = @p_sr_act_date);
INSERT INTO Search_Results (sr_act_date, sr_act_user, sr_client_reference, sr_cost_id, sr_folio_no, sr_input_parameters, sr_ins_date, sr_ins_user,
  sr_matter_id, sr_method_name, sr_online_url, sr_output, sr_provider, sr_provider_reference, sr_search_date, sr_search_user, sr_status,
  sr_status_details, sr_zsm_id)
SELECT @now, @p_sr_act_user, @p_sr_client_reference, @p_sr_cost_id, @p_sr_folio_no, @p_sr_input_parameters, @now, @p_sr_act_user,
  @p_sr_matter_id, @p_sr_method_name, @p_sr_online_url, @p_sr_output, @p_sr_provider, @p_sr_provider_reference, @p_sr_search_date,
  @p_sr_search_user, @p_sr_status, @p_sr_status_details, @p_sr_zsm_id
WHERE @p_action = 'Add';
UPDATE Search_Results SET sr_act_date = @now, sr_act_user = @p_sr_act_user, sr_client_reference = @p_sr_client_reference, sr_cost_id = @p_sr_cost_id,
  sr_folio_no = @p_sr_folio_no, sr_input_parameters = @p_sr_input_parameters, sr_matter_id = @p_sr_matter_id, sr_method_name = @p_sr_method_name,
  sr_online_url = @p_sr_online_url, sr_output = @p_sr_output, sr_provider = @p_sr_provider, sr_provider_reference = @p_sr_provider_reference,
  sr_search_date = @p_sr_search_date, sr_search_user = @p_sr_search_user, sr_status = @p_sr_status, sr_status_details = @p_sr_status_details,
  sr_zsm_id = @p_sr_zsm_id
WHERE @p_action = 'Modify' AND sr_id = @p_sr_id;
