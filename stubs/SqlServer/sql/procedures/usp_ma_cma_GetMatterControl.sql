-- Stand-in for the database procedure: the control record of a matter (MatterDataSet.MatterControl): its last index
-- number and the trust money it holds (the negated trust ledger).
-- @p_cmac_matter int
SELECT cmac_matter, cmac_no_inx, (SELECT -ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = cmac_matter) AS cmac_trt_tot
FROM MatterControl WHERE cmac_matter = @p_cmac_matter;
