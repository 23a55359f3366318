-- Stand-in for the database procedure: deletes one asset purchase if its action date is still the one read (error
-- 50000 if not).
-- @p_action varchar
-- @p_asp_act_date datetime
-- @p_asp_act_usr varchar
-- @p_asp_id int
SELECT 'The asset purchase was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Asset_Purchase WHERE asp_id = @p_asp_id AND asp_act_date = @p_asp_act_date);
DELETE FROM Asset_Purchase WHERE asp_id = @p_asp_id;
