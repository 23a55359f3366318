-- Stand-in for the database procedure: deletes one attribute index if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_dai_act_date datetime
-- @p_dai_act_user varchar
-- @p_dai_id int
SELECT 'The attribute index was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_AttributeIndexes WHERE dai_id = @p_dai_id AND dai_act_date = @p_dai_act_date);
DELETE FROM ls_AttributeIndexes WHERE dai_id = @p_dai_id;
