-- Stand-in for the database function: the description of a referral type (parameter type RC), else the type itself.
-- @p_refer_type varchar
SELECT coalesce((SELECT Par_Descript FROM Parameters WHERE Par_Type = 'RC' AND Par_Code = @p_refer_type), @p_refer_type)
