-- Stand-in for the database procedure: the web sites' session data (ClientAccessManager.LoadSessionData): one row. w_client_name is the name
-- (re_descript) of resource w_login_user, else of entity w_login_user (001 asks by its user's entity), '' for the site itself (an empty user); the folders and save name come
-- from parameter 00/DIR (Par_Acct1 user folders, par_details_1 documents, par_details_2 precedents,
-- par_details_3 save name), '' while it is absent; w_database_name is the stand-in's one database.
-- @w_login_user varchar
SELECT COALESCE((SELECT re_descript FROM Resources WHERE re_res_no = @w_login_user), (SELECT cm_name FROM Client WHERE cm_client_no = @w_login_user), '') AS w_client_name,
       'SolriVex' AS w_database_name,
       COALESCE(d.par_details_1, '') AS w_doc_directory,
       COALESCE(d.par_details_2, '') AS w_prec_directory,
       COALESCE(d.par_details_3, '') AS w_save_name,
       COALESCE(d.Par_Acct1, '') AS w_user_directory
FROM (SELECT 1) LEFT JOIN Parameters d ON d.Par_Type = '00' AND d.Par_Code = 'DIR';
