-- Stand-in for the database procedure: gives the resources with no mail sync option (re_sync_emails: I inbox, O sent
-- items, B both) the option B while the system keeps mail in step with folios (parameter 00/EMAILSYNC flagged Y;
-- otherwise nothing changes), stamped with p_act_user and the action date.
-- @p_act_user varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now",
  ifnull((SELECT upper(Par_Flag) FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'EMAILSYNC'), 'N') AS "@sync";
UPDATE Resources SET re_sync_emails = 'B', re_act_usr = @p_act_user, re_act_date = @now
WHERE @sync = 'Y' AND trim(ifnull(re_sync_emails, '')) = '';
