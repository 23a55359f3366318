-- Stand-in for the database procedure: the creditors of a matter - each supplier of its disbursements (D) with
-- their name, the number of disbursements and what they come to.
-- @p_mc_matter int
SELECT h.mc_person_no, c.cm_name, count(*) AS disbursements, sum(h.mc_amount) AS mc_amount, sum(ifnull(h.mc_gst_paid, 0)) AS mc_gst_paid
FROM Cost_History h LEFT JOIN Client c ON c.cm_client_no = h.mc_person_no
WHERE h.mc_matter = @p_mc_matter AND h.mc_tr_type = 'D' AND ifnull(h.mc_person_no, '') <> ''
GROUP BY h.mc_person_no ORDER BY c.cm_name, h.mc_person_no;
