-- Stand-in for the database procedure: marks a cash book item as a reconciliation adjustment (p_adjustment 'Y') or not;
-- error 50000 for an unknown item.
-- @p_bank_rec_id int
-- @p_adjustment varchar
SELECT 'Cash book item ' || ifnull(@p_bank_rec_id, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM gl_bank_rec WHERE glb_id = @p_bank_rec_id);
UPDATE gl_bank_rec SET glb_adjustment = @p_adjustment WHERE glb_id = @p_bank_rec_id;
