-- Stand-in for the database procedure: links a trust requisition to the folio that holds its document (error 50000
-- for an unknown requisition).
-- @p_trf_voucher_no int
-- @p_trf_folio_no int
-- @p_trf_act_user varchar
SELECT 'Requisition ' || @p_trf_voucher_no || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Requisition WHERE tr_voucher_no = @p_trf_voucher_no);
UPDATE Requisition SET tr_folio_no = @p_trf_folio_no WHERE tr_voucher_no = @p_trf_voucher_no;
