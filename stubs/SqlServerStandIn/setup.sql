-- Stand-in for SQL Server (see Program.cs): gives PostgreSQL what the SQL Server dialect of the
-- library needs. Idempotent; run by ./start as the postgres superuser with psql variables
-- pguser and pgpassword (the login the stand-in uses to reach PostgreSQL).
SET client_min_messages = warning;
SELECT format('CREATE ROLE %I LOGIN', :'pguser')
  WHERE NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = :'pguser') \gexec
ALTER ROLE :"pguser" PASSWORD :'pgpassword';
SELECT format('CREATE DATABASE %I OWNER %I', 'OfficeDemo', :'pguser')
  WHERE NOT EXISTS (SELECT 1 FROM pg_database WHERE datname = 'OfficeDemo') \gexec
\connect OfficeDemo
SET client_min_messages = warning;
CREATE SCHEMA IF NOT EXISTS dbo AUTHORIZATION :"pguser";
ALTER ROLE :"pguser" IN DATABASE "OfficeDemo" SET search_path = dbo, public;
DO $$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_type WHERE typname = 'uniqueidentifier') THEN
    CREATE DOMAIN public.uniqueidentifier AS uuid;
  END IF;
END $$;
CREATE OR REPLACE FUNCTION public.newid() RETURNS uuid LANGUAGE sql AS 'SELECT gen_random_uuid()';
