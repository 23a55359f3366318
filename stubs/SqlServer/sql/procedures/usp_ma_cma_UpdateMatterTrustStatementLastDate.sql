-- Stand-in for the database procedure: records the date of a matter's last trust statement
-- (Matter.cma_trust_stmt_date): p_statement_date, or the matter's close date when p_set_date_to_closed_date is 'Y'
-- and the matter is closed. Error 50000 when the matter does not exist.
-- @p_matter_no int
-- @p_set_date_to_closed_date varchar
-- @p_statement_date datetime
SELECT 'Matter ' || @p_matter_no || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_matter_no);
UPDATE Matter SET cma_trust_stmt_date = CASE WHEN @p_set_date_to_closed_date = 'Y' AND cma_date_cl IS NOT NULL THEN cma_date_cl ELSE @p_statement_date END
WHERE cma_matter = @p_matter_no;
