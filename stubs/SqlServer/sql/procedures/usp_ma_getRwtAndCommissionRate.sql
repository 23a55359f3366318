-- Stand-in for the database procedure: for a matter's trust investment (p_inv_no, its investment number), the
-- withholding tax rate and commission rate of the matter's client (Client.cm_rwt, cm_commission_rate) and the amount
-- invested (cmic_amount), each as text; empty when there is none.
-- @p_matter int
-- @p_inv_no int
-- @p_rwt varchar OUTPUT
-- @p_comm varchar OUTPUT
-- @p_balance varchar OUTPUT
SELECT '' AS "@p_rwt", '' AS "@p_comm", '' AS "@p_balance";
SELECT ifnull(c.cm_rwt, '') AS "@p_rwt", ifnull(c.cm_commission_rate, '') AS "@p_comm" FROM Matter m JOIN Client c ON c.cm_client_no = m.cma_client
WHERE m.cma_matter = @p_matter;
SELECT ifnull(CAST(cmic_amount AS text), '') AS "@p_balance" FROM Investments WHERE cmi_matter = @p_matter AND cmi_min = @p_inv_no;
