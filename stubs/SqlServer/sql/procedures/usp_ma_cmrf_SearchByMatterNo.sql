-- Stand-in for the database procedure: a matter's references (MatterReferenceSearchDataSet.VMatter_Ref).
-- @p_cmrf_matter int
SELECT cmrf_id AS cmrf_ID, cmrf_act_date, cmrf_act_usr, cmrf_details7, cmrf_matter, cmrf_ref, cmrf_remarks, cmrf_type
FROM MatterReferences WHERE cmrf_matter = @p_cmrf_matter ORDER BY cmrf_type, cmrf_id;
