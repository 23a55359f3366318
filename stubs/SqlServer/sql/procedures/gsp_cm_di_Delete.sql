-- Stand-in for the database procedure: deletes one diary appointment. As DiaryManager.DeleteDiary says, it
-- neither checks related records nor whether the appointment still exists or changed since it was read.
-- @p_action varchar
-- @p_di_act_date datetime
-- @p_di_act_user varchar
-- @p_di_id int
DELETE FROM Diary WHERE di_ID = @p_di_id;
