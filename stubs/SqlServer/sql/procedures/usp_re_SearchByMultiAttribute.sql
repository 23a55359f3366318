-- Stand-in for the database procedure: Resources rows by their skills (Resource_Attr). Condition 1 always applies,
-- conditions 2 and 3 when selected; each is "has a skill of type p_rea_typeN with attribute p_rea_attrN" (an empty
-- attribute: any of that type), negated when p_notN is 1, and joined to what comes before by AND (p_conditionN 0)
-- or OR (1), left to right. At most p_max_records rows, by resource number.
-- @p_not1 int
-- @p_rea_type1 varchar
-- @p_rea_attr1 varchar
-- @p_selected2 int
-- @p_condition2 int
-- @p_not2 int
-- @p_rea_type2 varchar
-- @p_rea_attr2 varchar
-- @p_selected3 int
-- @p_condition3 int
-- @p_not3 int
-- @p_rea_type3 varchar
-- @p_rea_attr3 varchar
-- @p_max_records int
SELECT r.* FROM Resources r,
  (SELECT re_res_no AS res,
     EXISTS (SELECT 1 FROM Resource_Attr WHERE rea_res_no = re_res_no AND rea_type = @p_rea_type1
             AND (ifnull(@p_rea_attr1, '') = '' OR rea_attr = @p_rea_attr1)) <> @p_not1 AS c1,
     EXISTS (SELECT 1 FROM Resource_Attr WHERE rea_res_no = re_res_no AND rea_type = @p_rea_type2
             AND (ifnull(@p_rea_attr2, '') = '' OR rea_attr = @p_rea_attr2)) <> @p_not2 AS c2,
     EXISTS (SELECT 1 FROM Resource_Attr WHERE rea_res_no = re_res_no AND rea_type = @p_rea_type3
             AND (ifnull(@p_rea_attr3, '') = '' OR rea_attr = @p_rea_attr3)) <> @p_not3 AS c3
   FROM Resources) m
WHERE m.res = r.re_res_no
  AND CASE WHEN @p_selected3 = 0 THEN
        CASE WHEN @p_selected2 = 0 THEN m.c1 WHEN @p_condition2 = 0 THEN m.c1 AND m.c2 ELSE m.c1 OR m.c2 END
      WHEN @p_condition3 = 0 THEN
        (CASE WHEN @p_selected2 = 0 THEN m.c1 WHEN @p_condition2 = 0 THEN m.c1 AND m.c2 ELSE m.c1 OR m.c2 END) AND m.c3
      ELSE (CASE WHEN @p_selected2 = 0 THEN m.c1 WHEN @p_condition2 = 0 THEN m.c1 AND m.c2 ELSE m.c1 OR m.c2 END) OR m.c3 END
ORDER BY r.re_res_no LIMIT @p_max_records;
