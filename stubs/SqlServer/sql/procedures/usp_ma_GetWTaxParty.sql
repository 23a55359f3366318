-- Stand-in for the database procedure: the party whose withholding tax a matter's trust investments carry - the
-- matter's client; no row for an unknown matter.
-- @p_matter_id int
SELECT cma_client FROM Matter WHERE cma_matter = @p_matter_id;
