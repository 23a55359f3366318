-- Stand-in for the database procedure: deletes one asset sale if its action date is still the one read (error 50000
-- if not).
-- @p_action varchar
-- @p_ass_act_date datetime
-- @p_ass_act_usr varchar
-- @p_ass_id int
SELECT 'The asset sale was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Asset_Sale WHERE ass_id = @p_ass_id AND ass_act_date = @p_ass_act_date);
DELETE FROM Asset_Sale WHERE ass_id = @p_ass_id;
