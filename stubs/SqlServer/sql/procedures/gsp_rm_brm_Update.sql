-- Stand-in for the database procedure: saves one brand mapping row (SqlHelper.UpdateRecords: p_ and each
-- column of the table as usp_rm_brm_GetById returns it). 'Add' inserts it; 'Modify' updates it if its action
-- date is still the one read (error 50000 if not). A work unit mapped already fails (duplicate key).
-- @p_action varchar
-- @p_brm_id int = NULL
-- @p_brm_work_unit varchar
-- @p_brm_brand_code varchar
-- @p_brm_act_date datetime = NULL
-- @p_brm_act_user varchar = NULL
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The brand mapping was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Brands_Mapping WHERE brm_id = @p_brm_id AND brm_act_date = @p_brm_act_date);
INSERT INTO Brands_Mapping (brm_work_unit, brm_brand_code, brm_ins_date, brm_ins_user, brm_act_date, brm_act_user)
SELECT @p_brm_work_unit, @p_brm_brand_code, @now, @p_brm_act_user, @now, @p_brm_act_user WHERE @p_action = 'Add';
UPDATE Brands_Mapping SET brm_work_unit = @p_brm_work_unit, brm_brand_code = @p_brm_brand_code, brm_act_date = @now, brm_act_user = @p_brm_act_user
WHERE @p_action = 'Modify' AND brm_id = @p_brm_id;
