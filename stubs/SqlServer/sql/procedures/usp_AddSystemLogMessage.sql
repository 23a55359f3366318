-- Stand-in for the database procedure: adds one message to the system log.
-- @application varchar
-- @dataType varchar
-- @id int
-- @action varchar
-- @details varchar
-- @flag varchar
-- @date datetime
-- @userName varchar
INSERT INTO System_Log (sl_application, sl_data_type, sl_item_id, sl_action, sl_details, sl_flag, sl_date, sl_user)
VALUES (@application, @dataType, @id, @action, @details, @flag, @date, @userName);
