-- Stand-in for the database procedure: the programs that user p_user_id may run (as usp_sys_sec_FindProgram: an
-- administrator any, another user those its Security records or its default user's grant) whose title contains
-- p_program_name or is like it: the Jaro similarity of name and title (case aside) at least p_jaro_threshold;
-- with that similarity (jaro), most similar first, then by title.
-- @p_user_id varchar
-- @p_program_name varchar
-- @p_jaro_threshold float = 0.7
WITH RECURSIVE n(k) AS (SELECT 1 UNION ALL SELECT k + 1 FROM n WHERE k < 255),
p(code, a, b, w) AS (
  SELECT prg_code, upper(@p_program_name), upper(ifnull(prg_title, '')),
    max(max(length(@p_program_name), length(ifnull(prg_title, ''))) / 2 - 1, 0)
  FROM Programs
  WHERE EXISTS (SELECT 1 FROM Resources WHERE re_res_no = @p_user_id
                AND instr('|' || upper(ifnull(re_system_access, '')) || '|', '|A|') > 0)
     OR EXISTS (SELECT 1 FROM Security WHERE sec_type = 'P' AND sec_program = prg_code
                AND (sec_user_id = @p_user_id OR sec_user_id IN
                     (SELECT sec_program FROM Security WHERE sec_user_id = @p_user_id AND sec_type = '1')))),
-- Jaro's matching, a character of the name at a time (ph 0 finds it in the title, ph 1 takes it): the first
-- character of the title within the window w that is not yet taken (taken ones become char(1) in rest).
j(code, a, b, w, i, ph, x, rest, m1) AS (
  SELECT code, a, b, w, 0, 0, 0, b, '' FROM p
  UNION ALL
  SELECT code, a, b, w, i + ph, 1 - ph,
    CASE WHEN ph = 1 THEN 0 WHEN instr(substr(rest, max(1, i + 1 - w), max(0, min(length(b), i + 1 + w) - max(1, i + 1 - w) + 1)),
      substr(a, i + 1, 1)) = 0 THEN 0 ELSE max(1, i + 1 - w) - 1 + instr(substr(rest, max(1, i + 1 - w),
      max(0, min(length(b), i + 1 + w) - max(1, i + 1 - w) + 1)), substr(a, i + 1, 1)) END,
    CASE WHEN ph = 1 AND x > 0 THEN substr(rest, 1, x - 1) || char(1) || substr(rest, x + 1) ELSE rest END,
    CASE WHEN ph = 1 AND x > 0 THEN m1 || substr(a, i + 1, 1) ELSE m1 END
  FROM j WHERE i < length(a)),
-- The matched characters of the name (m1) and of the title (m2), each in its own order.
r(code, a, b, m1, m2) AS (
  SELECT code, a, b, m1, ifnull((SELECT group_concat(substr(j.b, k, 1), '') FROM (SELECT k FROM n WHERE k <= length(j.b)
    AND substr(j.rest, k, 1) = char(1) ORDER BY k)), '')
  FROM j WHERE i = length(a) AND ph = 0),
s(code, jaro) AS (
  SELECT code, CASE WHEN length(m1) = 0 THEN 0.0 ELSE (length(m1) * 1.0 / length(a) + length(m1) * 1.0 / length(b)
    + (length(m1) - (SELECT count(*) FROM n WHERE k <= length(m1) AND substr(m1, k, 1) <> substr(m2, k, 1)) / 2.0)
    / length(m1)) / 3 END
  FROM r)
SELECT g.prg_code, g.prg_title, g.prg_program, g.prg_type, g.prg_help, round(s.jaro, 4) AS jaro
FROM Programs g JOIN s ON s.code = g.prg_code
WHERE upper(g.prg_title) LIKE '%' || upper(@p_program_name) || '%' OR s.jaro >= @p_jaro_threshold
ORDER BY s.jaro DESC, g.prg_title, g.prg_code;
