-- Stand-in for the database procedure: whether a bank's receipt transaction (receiptNo) can be reversed: errorMsg when
-- it does not exist or is reversed already; warningMsg when taking its trust allocations back would overdraw a matter.
-- @user varchar
-- @bankNo varchar
-- @receiptNo int
-- @errorMsg varchar OUTPUT
-- @warningMsg varchar OUTPUT
SELECT '' AS "@errorMsg", '' AS "@warningMsg";
SELECT 'Receipt ' || @receiptNo || ' of bank ' || ifnull(@bankNo, '') || ' does not exist.' AS "@errorMsg"
WHERE NOT EXISTS (SELECT 1 FROM Receipt WHERE csr_bank_no = @bankNo AND csr_rec_no = @receiptNo);
SELECT 'Receipt ' || @receiptNo || ' has already been reversed.' AS "@errorMsg"
FROM Receipt WHERE csr_bank_no = @bankNo AND csr_rec_no = @receiptNo AND csr_reversed = 'Y';
SELECT 'Reversing the receipt overdraws the trust balance of matter ' || a.cstd_matter || '.' AS "@warningMsg"
FROM Receipt_Allocations a JOIN Bank b ON b.bk_bank = a.cstd_bank_no
WHERE a.cstd_bank_no = @bankNo AND a.cstd_rec_no = @receiptNo AND b.bk_type = 1 AND ifnull(a.cstd_matter, 0) <> 0 AND ifnull(a.cstd_apply_inv, '') = ''
  AND (SELECT ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = a.cstd_matter) + a.cstd_amount > 0;
