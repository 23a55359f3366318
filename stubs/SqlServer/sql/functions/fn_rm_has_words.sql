-- Stand-in for the database function: stand-in's own helper for the records searches (not a function the code calls): 1 when the text holds every
-- word of the search (any case; quotes, wildcards and the words AND, OR aside), else 0.
-- @text varchar
-- @search varchar
SELECT NOT EXISTS (WITH RECURSIVE w(word, rest) AS (
  SELECT '', trim(replace(replace(replace(replace(ifnull(@search, ''), '"', ' '), '*', ' '), '%', ' '), ',', ' ')) || ' '
  UNION ALL SELECT substr(rest, 1, instr(rest, ' ') - 1), ltrim(substr(rest, instr(rest, ' ') + 1)) FROM w WHERE rest <> ''
) SELECT 1 FROM w WHERE word <> '' AND upper(word) NOT IN ('AND', 'OR') AND instr(lower(ifnull(@text, '')), lower(word)) = 0)
