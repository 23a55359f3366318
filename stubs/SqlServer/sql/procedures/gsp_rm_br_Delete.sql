-- Stand-in for the database procedure: deletes one brand if its action date is still the one read (error
-- 50000 if not), and the work unit mappings to its code.
-- @p_action varchar
-- @p_br_act_date datetime
-- @p_br_act_user varchar
-- @p_br_id int
SELECT 'The brand was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Brands WHERE br_id = @p_br_id AND br_act_date = @p_br_act_date);
DELETE FROM Brands_Mapping WHERE brm_brand_code = (SELECT br_brand_code FROM Brands WHERE br_id = @p_br_id);
DELETE FROM Brands WHERE br_id = @p_br_id;
