-- Stand-in for the database function: the next deed bundle number, one more than the highest bundle (the first
-- part of a packet number, bundle-packet[-document]) that the deeds hold.
SELECT ifnull(max(CAST(CASE WHEN instr(dr_packet_no, '-') > 0 THEN substr(dr_packet_no, 1, instr(dr_packet_no, '-') - 1) ELSE dr_packet_no END AS int)), 0) + 1
FROM Deeds WHERE ifnull(dr_packet_no, '') <> ''
