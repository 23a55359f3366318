-- Stand-in for the database procedure: the ids of the items of an import (p_item_data: <bank_statement_import> of
-- <item><id/><date/><amount/><description/></item>) that a statement of bank p_bank already holds (same date, amount
-- and description).
-- @p_bank varchar
-- @p_item_data varchar
WITH RECURSIVE s(rest, item) AS (
  SELECT @p_item_data, NULL
  UNION ALL
  SELECT substr(rest, instr(rest, '</item>') + 7), substr(rest, instr(rest, '<item>') + 6, instr(rest, '</item>') - instr(rest, '<item>') - 6)
  FROM s WHERE instr(rest, '<item>') > 0),
x AS (SELECT
  CAST(substr(item, instr(item, '<id>') + 4, instr(item, '</id>') - instr(item, '<id>') - 4) AS int) AS id,
  date(substr(item, instr(item, '<date>') + 6, instr(item, '</date>') - instr(item, '<date>') - 6)) AS d,
  CAST(substr(item, instr(item, '<amount>') + 8, instr(item, '</amount>') - instr(item, '<amount>') - 8) AS real) AS amount,
  CASE WHEN instr(item, '<description>') > 0 THEN replace(replace(replace(replace(replace(
    substr(item, instr(item, '<description>') + 13, instr(item, '</description>') - instr(item, '<description>') - 13),
    '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&amp;', '&') ELSE '' END AS description
  FROM s WHERE item IS NOT NULL)
SELECT x.id FROM x WHERE EXISTS (SELECT 1 FROM GL_Bank_Statement_Item i JOIN GL_Bank_Statement_Head h ON h.bshd_id = i.bsit_head_id
  WHERE h.bshd_bank_no = @p_bank AND date(i.bsit_transaction_date) = x.d AND round(i.bsit_amount, 2) = round(x.amount, 2)
    AND ifnull(i.bsit_description, '') = x.description)
ORDER BY x.id;
