-- Stand-in for the database function: entry number n (from 1) of text split at a separator, '' when it has fewer.
-- @n int
-- @text varchar
-- @separator varchar
SELECT ifnull((WITH RECURSIVE e(i, v, rest) AS (
  SELECT 0, NULL, ifnull(@text, '') || @separator
  UNION ALL SELECT i + 1, substr(rest, 1, instr(rest, @separator) - 1), substr(rest, instr(rest, @separator) + length(@separator)) FROM e WHERE rest <> ''
) SELECT v FROM e WHERE i = @n), '')
