-- Stand-in for the database procedure: deletes one investment if its action date is still the one read (no date:
-- not compared); error 50000 if not, or if it no longer exists. An investment with transactions in its history
-- is not deleted (error 50000).
-- @p_action varchar
-- @p_cmi_act_date datetime
-- @p_cmi_act_usr varchar
-- @p_cmi_id int
SELECT 'The investment was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Investments WHERE cmi_id = @p_cmi_id AND (@p_cmi_act_date IS NULL OR cmi_act_date = @p_cmi_act_date));
SELECT 'The investment has transactions and cannot be deleted.' AS "@error"
WHERE EXISTS (SELECT 1 FROM Investments i JOIN Investment_History h ON h.cmih_matter = i.cmi_matter AND h.cmih_min = i.cmi_min WHERE i.cmi_id = @p_cmi_id);
DELETE FROM Investments WHERE cmi_id = @p_cmi_id;
