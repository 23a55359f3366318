-- Stand-in for the database procedure: the allocations of a bank's receipt transaction (with its reversal's).
-- @p_cstd_bank_no varchar
-- @p_cstd_rec_no int
SELECT * FROM Receipt_Allocations WHERE cstd_bank_no = @p_cstd_bank_no AND cstd_rec_no = @p_cstd_rec_no ORDER BY cstd_ID;
