-- Stand-in for the database procedure: copies cabinet p_cab_id (its security level and all its items) into a new
-- cabinet of file (p_cab_file_ind, p_cab_file_no) with the name, notes and finalised flag given, as p_act_user,
-- and returns the new cab_id. Error 50000 for an unknown cabinet.
-- @p_cab_id int
-- @p_cab_file_ind varchar
-- @p_cab_file_no varchar
-- @p_cab_finalised varchar
-- @p_cab_name varchar
-- @p_cab_notes varchar
-- @p_act_user varchar
SELECT 'Cabinet ' || @p_cab_id || ' was not found.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Cabinets WHERE cab_id = @p_cab_id);
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
INSERT INTO Cabinets (cab_act_date, cab_act_user, cab_file_ind, cab_file_no, cab_finalised, cab_ins_user, cab_name, cab_notes, cab_sec_level)
SELECT @now, @p_act_user, @p_cab_file_ind, @p_cab_file_no, @p_cab_finalised, @p_act_user, @p_cab_name, @p_cab_notes, cab_sec_level
FROM Cabinets WHERE cab_id = @p_cab_id;
SELECT last_insert_rowid() AS "@new_id";
INSERT INTO Cabinet_Items (cabi_act_date, cabi_act_user, cabi_cab_id, cabi_file_ind, cabi_file_no, cabi_section, cabi_sort_order)
SELECT @now, @p_act_user, @new_id, cabi_file_ind, cabi_file_no, cabi_section, cabi_sort_order FROM Cabinet_Items WHERE cabi_cab_id = @p_cab_id;
SELECT @new_id AS cab_id;
