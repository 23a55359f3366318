-- Stand-in for the database procedure: the components (time T, scale S, disbursement D) of a matter's service.
-- @p_mcc_matter int
-- @p_mcc_service_no int
SELECT * FROM MatterComponents WHERE mcc_matter = @p_mcc_matter AND mcc_service_no = @p_mcc_service_no ORDER BY mcc_base, mcc_id;
