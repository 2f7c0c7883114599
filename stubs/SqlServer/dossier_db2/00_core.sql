-- Stand-in for the Dossier SQL Server database DB2 (PostgreSQL, reached through the SQL Server stand-in):
-- each organisation's PowerSchool sync configuration and the sync log.

CREATE TABLE dos_sync_config (top_org_id int PRIMARY KEY, ps_service_link varchar(200), ps_odbc_con_str varchar(500));
CREATE TABLE dos_sync_log (log_id serial PRIMARY KEY, ip varchar(20), sync_log text, log_time timestamp DEFAULT now());

CREATE FUNCTION dos_sync_add_log(ip varchar, sync_log text) RETURNS void LANGUAGE sql AS
$$ INSERT INTO dos_sync_log (ip, sync_log) VALUES ($1, $2) $$;

CREATE FUNCTION dos_PS_sync_config_get(top_org_id int) RETURNS SETOF dos_sync_config LANGUAGE sql AS
$$ SELECT * FROM dos_sync_config c WHERE c.top_org_id = $1 $$;
