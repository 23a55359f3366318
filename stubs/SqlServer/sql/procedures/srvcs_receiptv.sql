-- Stand-in for the database procedure: checks a receipt header before it is saved (error 50000 otherwise): the bank
-- and the entity must exist, the amount must be more than 0, a cheque (media 'C') needs its drawer, and a printed
-- receipt number must not be used already in the bank.
-- @w_bank_no varchar
-- @w_media varchar
-- @w_client varchar
-- @w_office varchar
-- @w_amount decimal
-- @w_prec_no int
-- @w_rpf varchar
-- @w_drawer varchar
-- @w_date datetime
SELECT 'Bank ' || ifnull(@w_bank_no, '') || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Bank WHERE bk_bank = @w_bank_no);
SELECT 'Entity ' || ifnull(@w_client, '') || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Client WHERE cm_client_no = @w_client);
SELECT 'The receipt amount must be more than 0.' AS "@error" WHERE ifnull(@w_amount, 0) <= 0;
SELECT 'A cheque needs its drawer.' AS "@error" WHERE @w_media = 'C' AND ifnull(@w_drawer, '') = '';
SELECT 'Receipt number ' || @w_prec_no || ' has already been used.' AS "@error"
WHERE ifnull(@w_prec_no, 0) <> 0 AND EXISTS (SELECT 1 FROM Receipt WHERE csr_bank_no = @w_bank_no AND csr_prec_no = @w_prec_no);
