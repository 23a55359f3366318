-- Stand-in for the database procedure: every scheduled job, by id (JobSchedulerManager.GetJobs).
SELECT * FROM Jobs ORDER BY j_id;
