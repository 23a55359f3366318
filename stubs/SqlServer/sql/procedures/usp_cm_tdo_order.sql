-- Stand-in for the database procedure: saves user p_login_user's own order of bring-ups: the bring-ups of p_list
-- (item numbers, comma separated) take the places 1, 2, ... in To_Do_Order in that order, in place of the user's
-- order before. Error 50000 when a number is not a bring-up.
-- @p_list varchar
-- @p_login_user varchar
CREATE TEMP TABLE IF NOT EXISTS bringup_order (n integer PRIMARY KEY AUTOINCREMENT, item_no int);
DELETE FROM temp.bringup_order;
WITH RECURSIVE split(no, rest) AS (
  SELECT NULL, ifnull(@p_list, '') || ','
  UNION ALL SELECT trim(substr(rest, 1, instr(rest, ',') - 1)), substr(rest, instr(rest, ',') + 1) FROM split WHERE rest <> ''
)
INSERT INTO temp.bringup_order (item_no) SELECT CAST(no AS integer) FROM split WHERE ifnull(no, '') <> '';
SELECT 'Bring-up ' || item_no || ' does not exist.' AS "@error" FROM temp.bringup_order
WHERE item_no NOT IN (SELECT tdl_item_no FROM To_Do_List) LIMIT 1;
DELETE FROM To_Do_Order WHERE tdo_user = @p_login_user;
INSERT OR REPLACE INTO To_Do_Order (tdo_user, tdo_item_no, tdo_seq, tdo_act_date)
SELECT @p_login_user, item_no, row_number() OVER (ORDER BY n), strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
FROM temp.bringup_order;
