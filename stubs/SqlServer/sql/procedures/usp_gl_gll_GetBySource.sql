-- Stand-in for the database procedure: the general ledger records linked to a source record: the GL transactions
-- (gl_history) of type p_gll_type posted from source p_gll_source_id (glf_source_no), in posting order.
-- @p_gll_type varchar
-- @p_gll_source_id int
SELECT * FROM gl_history WHERE glf_type = @p_gll_type AND glf_source_no = @p_gll_source_id ORDER BY glf_ID;
