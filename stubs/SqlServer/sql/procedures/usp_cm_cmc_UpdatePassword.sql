-- Stand-in for the database procedure: sets the web password of client p_cmc_client_no, the password its web
-- login (srvsys_clogin, the resource of that number) is checked against; error 50000 if it has no web login.
-- @p_cmc_client_no varchar
-- @p_cmc_password varchar
SELECT 'Client ' || @p_cmc_client_no || ' has no web login.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Resources WHERE re_res_no = @p_cmc_client_no);
UPDATE Resources SET re_password = @p_cmc_password WHERE re_res_no = @p_cmc_client_no;
