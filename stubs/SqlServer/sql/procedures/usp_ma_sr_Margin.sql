-- Stand-in for the database procedure: the profit margin (a percentage) added to the cost of outside searches:
-- with p_type 'v' its value, kept in the CITEC parameter (00/CITEC, Par_Num1; 0 while it is absent).
-- @p_type varchar
SELECT COALESCE((SELECT Par_Num1 FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'CITEC'), 0) AS w_margin WHERE @p_type = 'v';
