-- Stand-in for the database procedure: the STP reports in one status.
-- @p_stp_status varchar
SELECT stp_id, stp_conversation_id, stp_status_date FROM pp_stp_reports WHERE stp_status = @p_stp_status ORDER BY stp_id;
