-- Stand-in for the database procedure: the last receipt by a payment media that paid a bill (an allocation applied to
-- bill p_moi_ref_no).
-- @p_moi_ref_no varchar
-- @p_csr_media varchar
SELECT r.* FROM Receipt r
WHERE r.csr_media = @p_csr_media AND EXISTS (SELECT 1 FROM Receipt_Allocations a WHERE a.cstd_bank_no = r.csr_bank_no
  AND a.cstd_rec_no = r.csr_rec_no AND a.cstd_apply_inv = @p_moi_ref_no)
ORDER BY r.csr_date DESC, r.csr_rec_no DESC LIMIT 1;
