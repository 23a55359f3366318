-- Stand-in for the database procedure: deletes a matter and its control record if its action date is still
-- the one read (error 50000 if not).
-- @p_action varchar
-- @p_cma_act_date datetime
-- @p_cma_act_user varchar
-- @p_cma_matter int
SELECT 'The matter was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_cma_matter AND cma_act_date = @p_cma_act_date);
DELETE FROM MatterControl WHERE cmac_matter = @p_cma_matter;
DELETE FROM Matter WHERE cma_matter = @p_cma_matter;
