-- Stand-in for the database procedure: every service path of the web service's generic data access with its procedures (026 LMServiceConfig).
SELECT service_path, table_for_meta, get_proc, get_by_id_proc, update_proc, add_proc, delete_proc FROM Service_Config;
