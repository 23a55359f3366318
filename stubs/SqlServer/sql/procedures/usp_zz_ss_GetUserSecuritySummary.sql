-- Stand-in for the database procedure: what user p_user may run: each program its Security records (type 'P') or
-- those of its default user grant, with the record it comes from and whether it is for enquiry only; every program
-- for an administrator (access type 'A'). Internal programs (prg_internal 'Y') only with p_include_internal 'Y'.
-- @p_user varchar
-- @p_include_internal varchar
SELECT (SELECT instr('|' || upper(ifnull(re_system_access, '')) || '|', '|A|') > 0 FROM Resources WHERE re_res_no = @p_user) AS "@admin";
SELECT p.prg_code, p.prg_title, p.prg_type, s.sec_user_id AS granted_by, ifnull(s.sec_enquiry, 'N') AS sec_enquiry
FROM Programs p
LEFT JOIN Security s ON s.sec_type = 'P' AND s.sec_program = p.prg_code
  AND (s.sec_user_id = @p_user OR s.sec_user_id IN (SELECT sec_program FROM Security WHERE sec_user_id = @p_user AND sec_type = '1'))
WHERE (s.sec_ID IS NOT NULL OR ifnull(@admin, 0) = 1) AND (ifnull(p.prg_internal, 'N') <> 'Y' OR @p_include_internal = 'Y')
ORDER BY p.prg_code, s.sec_user_id <> @p_user;
