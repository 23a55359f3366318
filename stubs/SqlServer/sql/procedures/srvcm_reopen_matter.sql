-- Stand-in for the database procedure: re-opens a closed matter (clears its close date and actual destroy
-- date); error 50000 when the matter does not exist or is not closed.
-- @p_cma_matter int
-- @p_act_user varchar
SELECT 'Matter ' || @p_cma_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_cma_matter);
SELECT 'Matter ' || @p_cma_matter || ' is not closed.' AS "@error"
WHERE EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_cma_matter AND cma_date_cl IS NULL);
UPDATE Matter SET cma_date_cl = NULL, cma_destroy_date_actual = NULL, cma_act_user = @p_act_user,
  cma_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
WHERE cma_matter = @p_cma_matter;
