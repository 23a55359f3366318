-- Stand-in for the database procedure: pairs of a bank's unreconciled statement item and cash book item of the same
-- amount, the nearest in date first, each item in one pair at most, proposed for reconciling (w_reconcile 'Y').
-- @p_bank varchar
WITH s AS (SELECT i.* FROM GL_Bank_Statement_Item i JOIN GL_Bank_Statement_Head h ON h.bshd_id = i.bsit_head_id
    WHERE h.bshd_bank_no = @p_bank AND i.bsit_rec_no IS NULL),
b AS (SELECT * FROM gl_bank_rec WHERE glb_bk_code = @p_bank AND glb_rec_flag = 'N'),
d AS (SELECT s.bsit_id, b.glb_id, abs(julianday(date(b.glb_date)) - julianday(date(s.bsit_transaction_date))) AS days
    FROM s JOIN b ON round(b.glb_amount, 2) = round(s.bsit_amount, 2)),
p AS (SELECT d.bsit_id, (SELECT d2.glb_id FROM d d2 WHERE d2.bsit_id = d.bsit_id ORDER BY d2.days, d2.glb_id LIMIT 1) AS glb_id
    FROM d GROUP BY d.bsit_id)
SELECT p.bsit_id, p.glb_id, 'Y' AS w_reconcile, s.bsit_transaction_date, s.bsit_description, s.bsit_amount, b.glb_date, b.glb_ref, b.glb_nar
FROM p JOIN s ON s.bsit_id = p.bsit_id JOIN b ON b.glb_id = p.glb_id
WHERE p.bsit_id = (SELECT min(p2.bsit_id) FROM p p2 WHERE p2.glb_id = p.glb_id)
ORDER BY p.bsit_id;
