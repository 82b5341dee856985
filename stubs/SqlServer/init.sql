-- Plain stand-in for SQL Server, written for this project's tests: the PostgreSQL side, run at
-- every start. Schema _tds holds what translated T-SQL calls (SQL Server's built-in functions,
-- operators T-SQL has and PostgreSQL lacks) and the stand-in's own catalog (procedures, the
-- spelling of names, open connections).
create schema if not exists _tds;
create schema if not exists master;
create schema if not exists tempdb;
create table if not exists _tds.procs (id serial, db text, name text, params text, body text, primary key (db, name));
create table if not exists _tds.syn (db text, name text, base text, primary key (db, name));
create table if not exists _tds.names (lname text primary key, name text not null);
create table if not exists _tds.sessions (spid int primary key, dbname text, hostname text, program_name text, loginame text,
  login_time timestamp default localtimestamp);
delete from _tds.sessions;

-- A database is a schema; PostgreSQL's own schemas and _tds are not databases.
create or replace view _tds.databases as
  select nspname::text as name, oid::int as database_id, current_setting('tds.collation', true) as collation_name,
    nullif(split_part(current_setting('tds.productversion', true), '.', 1), '')::int * 10 as compatibility_level
  from pg_namespace where nspname !~ '^pg_' and nspname not in ('information_schema', 'public', '_tds');
-- The stand-in's open connections; it has no transactions, so nothing is open or blocked.
create or replace view _tds.sysprocesses as
  select s.spid, coalesce(n.oid::int, 0) as dbid, s.hostname, s.program_name, s.loginame, 'AWAITING COMMAND'::text as cmd,
    0 as open_tran, 0 as blocked, s.login_time
  from _tds.sessions s left join pg_namespace n on n.nspname = s.dbname;

-- The current database's synonyms (each a view), their base objects as CREATE SYNONYM wrote them; all in dbo.
create or replace view _tds.synonyms as select name, 1 as schema_id, base as base_object_name from _tds.syn where db = current_schema();

create or replace function _tds.getdate() returns timestamp language sql volatile as $$ select clock_timestamp()::timestamp(3) $$;
create or replace function _tds.newid() returns uuid language sql volatile as $$ select gen_random_uuid() $$;
create or replace function _tds.db_name() returns text language sql stable as $$ select current_schema()::text $$;
create or replace function _tds.db_name(id int) returns text language sql stable as $$ select name from _tds.databases where database_id = id $$;
create or replace function _tds.db_id(n text) returns int language sql stable as $$ select database_id from _tds.databases where lower(name) = lower(n) $$;
create or replace function _tds.host_name() returns text language sql stable as $$ select current_setting('tds.host', true) $$;
create or replace function _tds.system_user() returns text language sql stable as $$ select current_setting('tds.login', true) $$;
create or replace function _tds.serverproperty(p text) returns text language sql stable as $$
  select case when lower(p) in ('productversion', 'collation', 'edition') then current_setting('tds.' || lower(p), true) end $$;
create or replace function _tds.schema_name(id int default 1) returns text language sql immutable as $$
  select case id when 1 then 'dbo' when 2 then 'guest' when 3 then 'INFORMATION_SCHEMA' when 4 then 'sys' end $$;
create or replace function _tds.quotename(s text, q text default '[') returns text language sql immutable as $$
  select case when length(s) <= 128 and q in ('[', ']', '"', '''', '`') then l || replace(s, r, r || r) || r end
  from (select case q when ']' then '[' else q end l, case q when '[' then ']' else q end r) x $$;
create or replace function _tds.month(d timestamp) returns int language sql immutable as $$ select date_part('month', d)::int $$;
-- DATEDIFF counts the unit boundaries crossed between a and b, as SQL Server does.
create or replace function _tds.datediff(u text, a timestamp, b timestamp) returns int language sql immutable as $$
  select (case u when 'year' then date_part('year', b) - date_part('year', a)
    when 'month' then (date_part('year', b) - date_part('year', a)) * 12 + date_part('month', b) - date_part('month', a)
    when 'day' then b::date - a::date
    when 'hour' then date_part('epoch', date_trunc('hour', b) - date_trunc('hour', a)) / 3600
    when 'minute' then date_part('epoch', date_trunc('minute', b) - date_trunc('minute', a)) / 60
    when 'second' then date_part('epoch', date_trunc('second', b) - date_trunc('second', a)) end)::int $$;
-- OBJECT_ID('[db.][dbo.]name'[, type]): a table, view or function, or with type 'P' a procedure.
create or replace function _tds.object_id(n text, t text default null) returns int language sql stable as $$
  with p as (select string_to_array(replace(replace(n, '[', ''), ']', ''), '.') a),
  q as (select coalesce((select name from _tds.databases where array_length(a, 1) > 2 and lower(name) = lower(a[1])), current_schema()) s,
    lower(a[array_length(a, 1)]) o from p)
  select case when upper(t) = 'P' then (select 1000000000 + id from _tds.procs where db = s and name = o)
    else coalesce((select oid::int from pg_class where relnamespace = to_regnamespace(quote_ident(s)) and relname = o and relkind in ('r', 'v', 'p')),
      (select min(oid)::int from pg_proc where pronamespace = to_regnamespace(quote_ident(s)) and proname = o)) end from q $$;

-- T-SQL's + joins strings; a bit equals 0 or 1.
create or replace function _tds.bool_eq(a boolean, b int) returns boolean language sql immutable as $$ select a = (b <> 0) $$;
create or replace function _tds.int_eq(b int, a boolean) returns boolean language sql immutable as $$ select a = (b <> 0) $$;
do $$ begin create operator _tds.+ (leftarg = text, rightarg = text, function = textcat); exception when duplicate_function then null; end $$;
do $$ begin create operator _tds.= (leftarg = boolean, rightarg = int, function = _tds.bool_eq); exception when duplicate_function then null; end $$;
do $$ begin create operator _tds.= (leftarg = int, rightarg = boolean, function = _tds.int_eq); exception when duplicate_function then null; end $$;
-- A bit column takes 0 and 1 in INSERT and UPDATE: the int-to-boolean cast becomes an assignment
-- cast in this database (needs a superuser; without one, write true and false).
do $$ begin update pg_cast set castcontext = 'a' where castsource = 'int4'::regtype and casttarget = 'bool'::regtype;
  exception when insufficient_privilege then null; end $$;
