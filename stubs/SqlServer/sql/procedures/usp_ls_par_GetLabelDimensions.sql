-- Stand-in for the database procedure: the label dimensions kept in parameter row 00/LABELS, three
-- comma-separated strings (margins and size, pitches and counts, font and size); no row when none is saved.
SELECT ifnull(par_details_1, '') AS par_details_1, ifnull(par_details_2, '') AS par_details_2, ifnull(par_details_3, '') AS par_details_3
FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'LABELS';
