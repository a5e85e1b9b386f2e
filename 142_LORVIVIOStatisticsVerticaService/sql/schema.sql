-- Tables of the statistics database that the Vertica data and report services read, as their
-- own SQL names them, created in PostgreSQL (which stands in for Vertica). Names are unquoted,
-- so they fold to lower case as the services' unquoted names do. Safe to run again.

-- Vertica's ISNULL(a, b) is COALESCE(a, b).
CREATE OR REPLACE FUNCTION ISNULL(anyelement, anyelement) RETURNS anyelement
    LANGUAGE SQL IMMUTABLE AS 'SELECT COALESCE($1, $2)';
-- Vertica's IFNULL(a, b) is the same.
CREATE OR REPLACE FUNCTION IFNULL(anyelement, anyelement) RETURNS anyelement
    LANGUAGE SQL IMMUTABLE AS 'SELECT COALESCE($1, $2)';

-- Social club accounts, clans and countries (Conversion.SocialClubSchema).
CREATE SCHEMA IF NOT EXISTS socialclub;
CREATE TABLE IF NOT EXISTS socialclub.PlayerAccount (
    AccountId BIGINT NOT NULL, PlatformId INTEGER NOT NULL, UserId BIGINT, UserName VARCHAR(64),
    SolvitraId BIGINT, CreatedDate TIMESTAMP, LastUpdatedDate TIMESTAMP);
CREATE TABLE IF NOT EXISTS socialclub.SolvitraAccount (
    SolvitraId BIGINT NOT NULL, Nickname VARCHAR(64), CreatedDate TIMESTAMP, LastUpdatedDate TIMESTAMP);
CREATE TABLE IF NOT EXISTS socialclub.ClanDesc (
    Id BIGINT NOT NULL, Name VARCHAR(128), LastUpdatedDate TIMESTAMP);
CREATE TABLE IF NOT EXISTS socialclub.ClanMembers (
    Id BIGINT NOT NULL, ClanId BIGINT NOT NULL, SolvitraId BIGINT, LastUpdatedDate TIMESTAMP);
CREATE TABLE IF NOT EXISTS socialclub.Country (
    Name VARCHAR(128), Code VARCHAR(8));

-- User-generated missions (Conversion.UGCSchema).
CREATE SCHEMA IF NOT EXISTS ugc;
CREATE TABLE IF NOT EXISTS ugc.gta5mission_metadata (
    PublicContentId VARCHAR(64) NOT NULL, ContentName VARCHAR(256), PlatformId INTEGER, UserId BIGINT,
    CategoryId INTEGER, Data_Gen_Type INTEGER, Version INTEGER, CreatedDate TIMESTAMP,
    UpdatedDate TIMESTAMP, PublishedDate TIMESTAMP);

-- Telemetry, one schema per platform (Conversion.PlatformToSchema).
DO $$
DECLARE s TEXT;
BEGIN
    FOREACH s IN ARRAY ARRAY['gta5_ps3', 'gta5_xbox360', 'gta5_sc', 'gta5_win'] LOOP
        EXECUTE format('CREATE SCHEMA IF NOT EXISTS %I', s);
        -- One row per telemetry submission: build version (ver), level (lvl), mission id (mid).
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5_header (
            SubmissionId BIGINT NOT NULL, ver INTEGER, lvl BIGINT, mid BIGINT, DateTime TIMESTAMP)', s);
        -- Frame samples: position (x, y), frame rate (fps), update/draw/gpu times (ut, dt, gt),
        -- index, gbuffer index, object and drawcall counts (idx, gidx, oc, dcc), cutscene hash
        -- (cut), automated test number (au), game paused (gp) and loading screen (ls) flags.
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_DRAW_LISTS (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, build BIGINT, au INTEGER,
            x DOUBLE PRECISION, y DOUBLE PRECISION, fps DOUBLE PRECISION, ut DOUBLE PRECISION,
            dt DOUBLE PRECISION, gt DOUBLE PRECISION, idx BIGINT, gidx BIGINT, oc BIGINT, dcc BIGINT,
            cut BIGINT, gp INTEGER, ls INTEGER)', s);
        -- Memory shortfall samples: position (x, y), physical and virtual shortfall (msf, vsf).
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_HEATMAP (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, x DOUBLE PRECISION, y DOUBLE PRECISION,
            msf DOUBLE PRECISION, vsf DOUBLE PRECISION)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_SHAPETEST_COST (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT)', s);
        -- Asset pools: build config hash (build), mission hash (m); per pool its name hash (n)
        -- and peak (p).
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_MEMORY_POOL (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT NOT NULL, build BIGINT, m BIGINT)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_MEMORY_POOL_POOLS (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, ParentId BIGINT NOT NULL, n BIGINT, p BIGINT)', s);
        -- Memory stores: per store its name hash and peak, used and free memory.
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_MEMORY_STORE (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT NOT NULL, build BIGINT)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_MEMORY_STORE_STORE (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, ParentId BIGINT NOT NULL, name BIGINT,
            peak BIGINT, used BIGINT, free BIGINT)', s);
        -- Skeleton counts per mission: vehicles (v), peds (p), objects (o), buildings (b), total (t).
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_MEMORY_SKELETON (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, build BIGINT, m BIGINT,
            v BIGINT, p BIGINT, o BIGINT, b BIGINT, t BIGINT)', s);
        -- Memory usage per mission; per resource its name hash and used, free and peak memory.
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_MEMORY_USAGE (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT NOT NULL, build BIGINT, m BIGINT)', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.Telemetry_Gta5Debug_MEMORY_USAGE_USAGE (
            SubmissionId BIGINT NOT NULL, TupleId BIGINT, ParentId BIGINT NOT NULL, name BIGINT,
            used BIGINT, free BIGINT, peak BIGINT)', s);
        -- Profile stats: one row per stat value a gamer's profile held at LastUpdated, the
        -- integer or the float value set.
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.ProfileStats (
            PlayerAccountId BIGINT, GamerHandle VARCHAR(64), StatId BIGINT, StatName VARCHAR(128),
            IntegerValue BIGINT, FloatValue DOUBLE PRECISION, LastUpdated TIMESTAMP)', s);
    END LOOP;
END $$;
