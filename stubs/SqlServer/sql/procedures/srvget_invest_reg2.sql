-- Stand-in for the database procedure: the account name of a new investment of a matter - the other investor's
-- name when one is given (an entity number), else the matter's client's name; error 50000 when the matter does
-- not exist.
-- @w_cma_matter int
-- @w_other_investor varchar
-- @w_acct_name varchar OUTPUT
SELECT 'Matter ' || @w_cma_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @w_cma_matter);
SELECT ifnull((SELECT cm_name FROM Client WHERE cm_client_no = @w_other_investor AND ifnull(@w_other_investor, '') <> ''),
  (SELECT c.cm_name FROM Matter m JOIN Client c ON c.cm_client_no = m.cma_client WHERE m.cma_matter = @w_cma_matter)) AS "@w_acct_name";
