-- Stand-in for the database procedure: the instalment arrangement of a matter's bill.
-- @p_ins_matter int
-- @p_ins_ref_no varchar
SELECT * FROM Installment WHERE ins_matter = @p_ins_matter AND ins_ref_no = @p_ins_ref_no;
