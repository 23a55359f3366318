-- Stand-in for the database procedure: saves one search provider variable. 'Add' inserts it (error 50000 if the
-- provider has a variable of that name); 'Modify' updates variable p_spv_id if its action date is still the one
-- read (error 50000 if not). Both set the action date to now.
-- @p_action varchar
-- @p_spv_id int
-- @p_spv_provider varchar
-- @p_spv_variable varchar
-- @p_spv_description varchar
-- @p_spv_act_user varchar
-- @p_spv_act_date datetime
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Search provider ' || @p_spv_provider || ' has a variable ' || @p_spv_variable || ' already.' AS "@error"
WHERE EXISTS (SELECT 1 FROM SearchProviderVariables WHERE spv_provider = @p_spv_provider AND spv_variable = @p_spv_variable
              AND (@p_action = 'Add' OR spv_id <> @p_spv_id));
SELECT 'The search provider variable was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM SearchProviderVariables WHERE spv_id = @p_spv_id AND spv_act_date = @p_spv_act_date);
INSERT INTO SearchProviderVariables (spv_provider, spv_variable, spv_description, spv_act_date, spv_act_user)
SELECT @p_spv_provider, @p_spv_variable, @p_spv_description, @now, @p_spv_act_user WHERE @p_action = 'Add';
UPDATE SearchProviderVariables SET spv_provider = @p_spv_provider, spv_variable = @p_spv_variable, spv_description = @p_spv_description,
  spv_act_date = @now, spv_act_user = @p_spv_act_user
WHERE @p_action = 'Modify' AND spv_id = @p_spv_id;
