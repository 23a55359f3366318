-- Stand-in for the database procedure: the templates of document type p_pre_doc_type, by type.
-- @p_pre_doc_type varchar
SELECT * FROM Precedent_Reg_Search WHERE pre_doc_type = @p_pre_doc_type AND w_isbranded = 0 ORDER BY pre_type;
