-- Stand-in for the database procedure: saves one brand row (SqlHelper.UpdateRecords sends p_ and each column
-- of the table as usp_rm_br_GetById returns it). p_action 'Add' inserts it; 'Modify' updates it if its action
-- date is still the one read (error 50000 if not). A brand code already taken fails (duplicate key).
-- @p_action varchar
-- @p_br_id int = NULL
-- @p_br_brand_code varchar
-- @p_br_description varchar = NULL
-- @p_br_act_date datetime = NULL
-- @p_br_act_user varchar = NULL
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The brand was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Brands WHERE br_id = @p_br_id AND br_act_date = @p_br_act_date);
INSERT INTO Brands (br_brand_code, br_description, br_ins_date, br_ins_user, br_act_date, br_act_user)
SELECT @p_br_brand_code, @p_br_description, @now, @p_br_act_user, @now, @p_br_act_user WHERE @p_action = 'Add';
UPDATE Brands SET br_brand_code = @p_br_brand_code, br_description = @p_br_description, br_act_date = @now, br_act_user = @p_br_act_user
WHERE @p_action = 'Modify' AND br_id = @p_br_id;
